// Stand-in for the TextMesh Pro text components, for local runs and tests. Texts keep their rich
// text; textInfo.linkInfo is parsed from the <link="..."> tags, and link hit tests use a plain
// layout: character i of the text without tags spans x in [i, i + 1) from the left edge of the
// text's rectangle, over its whole height.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : MaskableGraphic
    {
        private string text_value = "";
        [NonSerialized] private TMP_TextInfo text_info;

        public virtual string text
        {
            get { return text_value; }
            set
            {
                text_value = value ?? "";
                text_info = null;
            }
        }

        /// <summary>The parsed text: characters without tags, and the links.</summary>
        public TMP_TextInfo textInfo
        {
            get
            {
                if (text_info == null) text_info = TMP_TextInfo.Parse(text_value);
                return text_info;
            }
        }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Selectable
    {
        private string text_value = "";

        public string text
        {
            get { return text_value; }
            set { text_value = value ?? ""; }
        }
    }

    public class TMP_TextInfo
    {
        public int characterCount;
        public int linkCount;
        public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];

        // A tag is "<" + optional "/" + a name or "#colour" + optional "=value" + ">".
        private static readonly Regex tag = new Regex("<(/?)([a-zA-Z#][a-zA-Z0-9\\-]*)(?:=(\"[^\"]*\"|[^>]*))?[^>]*>");

        internal static TMP_TextInfo Parse(string raw)
        {
            TMP_TextInfo info = new TMP_TextInfo();
            List<TMP_LinkInfo> links = new List<TMP_LinkInfo>();
            StringBuilder parsed = new StringBuilder();
            int open_link = -1;
            int position = 0;
            foreach (Match m in tag.Matches(raw))
            {
                parsed.Append(raw, position, m.Index - position);
                position = m.Index + m.Length;
                bool closing = m.Groups[1].Value == "/";
                if (!string.Equals(m.Groups[2].Value, "link", StringComparison.OrdinalIgnoreCase)) continue;
                if (!closing)
                {
                    Group value = m.Groups[3];
                    string id = value.Value.Trim('"');
                    links.Add(new TMP_LinkInfo
                    {
                        linkTextfirstCharacterIndex = parsed.Length,
                        link_id = id,
                    });
                    open_link = links.Count - 1;
                }
                else if (open_link >= 0)
                {
                    CloseLink(links, open_link, parsed);
                    open_link = -1;
                }
            }
            parsed.Append(raw, position, raw.Length - position);
            if (open_link >= 0) CloseLink(links, open_link, parsed);

            info.characterCount = parsed.Length;
            info.linkInfo = links.ToArray();
            info.linkCount = links.Count;
            return info;
        }

        private static void CloseLink(List<TMP_LinkInfo> links, int index, StringBuilder parsed)
        {
            TMP_LinkInfo link = links[index];
            link.linkTextLength = parsed.Length - link.linkTextfirstCharacterIndex;
            links[index] = link;
        }
    }

    public struct TMP_LinkInfo
    {
        /// <summary>Where the link's text starts in the text without tags.</summary>
        public int linkTextfirstCharacterIndex;
        public int linkTextLength;
        internal string link_id;

        /// <summary>Index of the link's last character in the text without tags.</summary>
        public int linkTextLastCharacterIndex { get { return linkTextfirstCharacterIndex + linkTextLength - 1; } }

        public string GetLinkID() { return link_id ?? ""; }
    }

    public static class TMP_TextUtilities
    {
        // The rectangle's screen-space box: world corners are screen coordinates when camera is
        // null (overlay canvas), else they go through the camera.
        private static Rect ScreenBox(RectTransform rectTransform, Camera camera)
        {
            Vector3[] corners = new Vector3[4];
            rectTransform.GetWorldCorners(corners);
            float x_min = float.MaxValue, x_max = float.MinValue, y_min = float.MaxValue, y_max = float.MinValue;
            foreach (Vector3 corner in corners)
            {
                Vector3 screen = camera == null ? corner : camera.WorldToScreenPoint(corner);
                x_min = Math.Min(x_min, screen.x);
                x_max = Math.Max(x_max, screen.x);
                y_min = Math.Min(y_min, screen.y);
                y_max = Math.Max(y_max, screen.y);
            }
            return new Rect(x_min, y_min, x_max - x_min, y_max - y_min);
        }

        public static bool IsIntersectingRectTransform(RectTransform rectTransform, Vector3 position, Camera camera)
        {
            if (rectTransform == null) return false;
            Rect box = ScreenBox(rectTransform, camera);
            return position.x >= box.xMin && position.x <= box.xMax && position.y >= box.yMin && position.y <= box.yMax;
        }

        /// <summary>The index in textInfo.linkInfo of the link under position, or -1.</summary>
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera)
        {
            if (text == null || text.rectTransform == null) return -1;
            Rect box = ScreenBox(text.rectTransform, camera);
            if (position.y < box.yMin || position.y > box.yMax) return -1;
            // The screen offset in units of the rectangle's own width.
            double offset = (position.x - box.xMin) / box.width * text.rectTransform.rect.width;
            if (offset < 0) return -1;
            int character = (int)Math.Floor(offset);
            TMP_TextInfo info = text.textInfo;
            if (character >= info.characterCount) return -1;
            for (int i = 0; i < info.linkCount; i++)
            {
                TMP_LinkInfo link = info.linkInfo[i];
                if (character >= link.linkTextfirstCharacterIndex && character <= link.linkTextLastCharacterIndex)
                    return i;
            }
            return -1;
        }
    }
}
