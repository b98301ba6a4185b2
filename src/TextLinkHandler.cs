/*
 * Turns URLs in a TextMeshPro text into link tags and opens the link under the pointer when
 * clicked, but only while General.Instance.enable_url_links is on. Awake starts an async setup
 * that polls every 0.1 seconds until a parent Canvas exists. It then picks the hit-test camera:
 * null for a screen-space overlay canvas, otherwise the canvas's world camera. LateUpdate tracks
 * the hovered link index, OnPointerClick opens the clicked link's ID as a URL, and
 * MakeTextClickable rewrites text through MakeLink.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.EventSystems;
using Debug = UnityEngine.Debug;

[RequireComponent(typeof(TMPro.TextMeshProUGUI))]
public class TextLinkHandler : MonoBehaviour, IPointerClickHandler
{
    private TMPro.TextMeshProUGUI pTextMeshPro;
    private Canvas pCanvas;
    private Camera pCamera;
    public TMPro.TMP_Text tmpro_text;

    public bool doesColorChangeOnHover = true;
    public Color hoverColor = new Color(0.23529412f, 0.47058824f, 1f);

    /// <summary>
    /// A value of -1 means no link is hovered; otherwise it is the index into textInfo.linkInfo of
    /// the link under the mouse.
    /// </summary>
    private int pCurrentLink = -1;
    
    public bool isLinkHighlighted
    {
        get { return pCurrentLink != -1; }
    }
    
    protected virtual void Awake()
    {
        AwaitExtensions.WrapErrors(awake_method());
    }

    private async Task awake_method()
    {
        pTextMeshPro = GetComponent<TMPro.TextMeshProUGUI>();
        pCanvas = GetComponentInParent<Canvas>();
        tmpro_text = this.GetComponent<TMPro.TMP_Text>();
        var wait = new WaitForSeconds(0.1f);
        // A Canvas converts to false while it is null, so this loops until a parent Canvas
        // appears, and LateUpdate does nothing until then.
        while (!pCanvas)
        {
            await wait;
            pCanvas = GetComponentInParent<Canvas>();
        }
        if (pCanvas.renderMode == RenderMode.ScreenSpaceOverlay)
            pCamera = null;
        else
            pCamera = pCanvas.worldCamera;
    }
    
    void LateUpdate()
    {
        if (pCanvas && General.Instance.enable_url_links)
        {
            bool isHoveringObject = TMPro.TMP_TextUtilities.IsIntersectingRectTransform(pTextMeshPro.rectTransform, Input.mousePosition, pCamera);

            int currentIndex = isHoveringObject
                ? TMPro.TMP_TextUtilities.FindIntersectingLink(pTextMeshPro, Input.mousePosition, pCamera)
                : -1;

            // Clearing first, then setting, means moving from link 2 straight to link 5 leaves 5,
            // and moving off every link leaves -1.
            if (pCurrentLink != -1 && currentIndex != pCurrentLink)
            {
                pCurrentLink = -1;
            }

            if (currentIndex != -1 && currentIndex != pCurrentLink)
            {
                pCurrentLink = currentIndex;
            }
        }
    }
    
    public void OnPointerClick(PointerEventData eventData)
    {
        if (General.Instance.enable_url_links)
        {
            int linkIndex = TMPro.TMP_TextUtilities.FindIntersectingLink(pTextMeshPro, Input.mousePosition, pCamera);

            if (linkIndex != -1)
            {

                TMPro.TMP_LinkInfo linkInfo = pTextMeshPro.textInfo.linkInfo[linkIndex];
                // MakeLink stores the URL itself as the link ID, so the ID is what gets opened.
                Application.OpenURL(linkInfo.GetLinkID());
            }
        }
    }

    public async Task MakeTextClickable(TMPro.TMP_Text text_object = null)
    {
        if (General.Instance.enable_url_links)
        {
            try
            {
                // The short wait comes before the text is read. Any exception is swallowed,
                // leaving the text as it was.
                await new WaitForSeconds(0.1f);

                if (text_object == null)
                {
                
                    var final_post = this.MakeLink(this.tmpro_text.text);
                    
                    this.tmpro_text.text = final_post;
                }
            
                else
                {
                    var final_post = this.MakeLink(text_object.text);
                    
                    text_object.text = final_post;
                }
            }
        
            catch (Exception)
            {
            }
        } 
    }

    protected string MakeLink(string txt)
    {
        // IgnoreCase lets an upper-case scheme such as HTTP match as well.
        var regexLink = new Regex("(ht|f)tp(s?)://([\\w+?\\.\\w+])+([a-zA-Z0-9\\~\\!\\@\\#\\$\\%\\^\\&amp;\\*\\(\\)_\\-\\=\\+\\\\\\/\\?\\.\\:\\;\\'\\,]*)?", RegexOptions.IgnoreCase);
        var links = regexLink.Matches(txt);

        // From the last match back, so each earlier match still stands where it was found.
        foreach (Match m in links.Reverse())
        {
            // Each http, https, ftp or ftps match becomes a link tag whose ID is the URL itself,
            // drawn in blue. Only the matched place is wrapped, so a repeated URL, or one that
            // starts another, is wrapped once at each place.
            txt = txt.Remove(m.Index, m.Length).Insert(m.Index, "<link=\"" + m.Value + "\"><color=blue>" + m.Value + "</color></link>");
        }
        // A text with no match comes back unchanged.
        return txt;
    }
}
