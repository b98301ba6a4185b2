/*
 * Turns one typed line into an action on the built scene or on the Devices settings, and returns
 * the text to print. Run splits the line, picks the command by its first word and hands object
 * paths to Find, which searches the roots that Scene gives; Type, Click and Show then act on the
 * found object through its components. Any exception inside a command, from a missing word to one
 * thrown by a clicked method, is caught and returned as a "cannot" line, so a bad command never
 * ends the loop feeding Run.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace Example
{
    /// <summary>
    /// The start's typed commands. Each runs on the main thread between frames and returns what
    /// it shows (empty when it shows nothing).
    /// </summary>
    public class Commands
    {
        /// <summary>
        /// Read only through Roots, so each Find searches the hierarchy as it stands at that
        /// moment, including children added under those roots after the build.
        /// </summary>
        private readonly Scene scene;

        public Commands(Scene scene)
        {
            this.scene = scene;
        }

        public string Run(string line)
        {
            // At most three parts: the command, its first argument and the untouched rest, so
            // "type TitleInput hello world" keeps "hello world" whole; a blank line gives no parts
            // and prints nothing.
            string[] words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return string.Empty;
            }
            try
            {
                switch (words[0])
                {
                    case "wait":
                        Host.Run(Number(words[1]));
                        return string.Empty;
                    case "type":
                        Type(Find(words[1]), words.Length > 2 ? words[2] : string.Empty);
                        return string.Empty;
                    case "click":
                        // The rest splits once more into a method name and one optional argument
                        // that may contain spaces; with no third part, words[2] throws and the
                        // catch reports it.
                        Click(Find(words[1]), words[2].Split(' ', 2));
                        return string.Empty;
                    case "show":
                        StringBuilder shown = new StringBuilder();
                        Show(Find(words[1]), 0, shown);
                        return shown.ToString().TrimEnd();
                    case "location":
                        // Three numbers are needed, but words holds at most three parts, so the
                        // line is split again without the limit: "location 1 2 3" gives words
                        // "location", "1", "2 3" but fix four parts.
                        string[] fix = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                        Devices.SetLocation(Number(fix[1]), Number(fix[2]), Number(fix[3]));
                        return string.Empty;
                    case "heading":
                        Devices.SetHeading(Number(words[1]));
                        return string.Empty;
                    case "media":
                        // The path is everything after "media" and the one character following it,
                        // so spaces inside the path survive; the bare command sets null.
                        Devices.media_file = words.Length > 1 ? System.IO.Path.GetFullPath(line.Trim().Substring(6)) : null;
                        return string.Empty;
                    case "facebook-token":
                        Devices.facebook_token = words.Length > 1 ? words[1] : null;
                        return string.Empty;
                    case "pointer":
                        Devices.SetPointer(Number(words[1]), Number(words[2].Split(' ')[0]));
                        return string.Empty;
                    default:
                        return "unknown command: " + words[0];
                }
            }
            catch (Exception ex)
            {
                // An exception thrown by a method called through reflection arrives wrapped, so
                // the inner one's message is shown when there is one.
                return "cannot " + line.Trim() + ": " + (ex.InnerException ?? ex).Message;
            }
        }

        /// <summary>
        /// Invariant culture makes "1.5" parse the same on every locale; a bad or missing word
        /// throws, and Run turns that into its "cannot" line.
        /// </summary>
        private static float Number(string word)
        {
            return float.Parse(word, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A name, or names separated by '/': each is looked up among the objects under the one
        /// before it, the first among all objects; inactive ones are found too.
        /// </summary>
        public GameObject Find(string path)
        {
            string[] names = path.Split('/');
            Transform found = null;
            foreach (GameObject root in scene.Roots())
            {
                // The first name is matched depth-first through the roots in build order; once
                // something is found, ?? skips the remaining roots, so the earliest match wins.
                found = found ?? FindUnder(root.transform, names[0], true);
            }
            for (int i = 1; found != null && i < names.Length; i++)
            {
                // Each later name is sought anywhere below the previous match, never the match
                // itself: "RegisterView/Password" reaches the register field, while a bare
                // "Password" finds the login one, built first.
                found = FindUnder(found, names[i], false);
            }
            if (found == null)
            {
                throw new ArgumentException("no object " + path);
            }
            return found.gameObject;
        }

        /// <summary>
        /// Pre-order depth-first search; enumerating a Transform yields inactive children too, so
        /// hidden windows can still be found and filled in.
        /// </summary>
        private static Transform FindUnder(Transform parent, string name, bool include_self)
        {
            if (include_self && parent.name == name)
            {
                return parent;
            }
            foreach (Transform child in parent)
            {
                Transform found = FindUnder(child, name, true);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        private static void Type(GameObject target, string text)
        {
            // A legacy InputField wins when both are present; an object with neither makes the
            // second assignment throw, which Run reports.
            if (target.GetComponent<InputField>() != null)
            {
                target.GetComponent<InputField>().text = text;
            }
            else
            {
                target.GetComponent<TMP_InputField>().text = text;
            }
        }

        /// <summary>
        /// Calls the public method on the object's first component that has it, as a button's
        /// click would; an argument is converted to the method's parameter type, and parameters
        /// left out take their defaults.
        /// </summary>
        private static void Click(GameObject target, string[] method_and_argument)
        {
            foreach (Component component in target.GetComponents<Component>())
            {
                foreach (MethodInfo method in component.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance))
                {
                    ParameterInfo[] parameters = method.GetParameters();
                    // Only a method with at least as many parameters as typed arguments qualifies,
                    // so a parameterless method is skipped when an argument is given; among
                    // same-named methods the first listed that fits is used.
                    if (method.Name != method_and_argument[0] || parameters.Length < method_and_argument.Length - 1)
                    {
                        continue;
                    }
                    object[] arguments = new object[parameters.Length];
                    for (int i = 0; i < parameters.Length; i++)
                    {
                        if (i == 0 && method_and_argument.Length > 1)
                        {
                            Type type = parameters[0].ParameterType;
                            // Enums parse by member name; other types go through Convert with
                            // invariant culture, so "3" for an int parameter becomes 3 and "0.5"
                            // for a float becomes 0.5.
                            arguments[0] = type.IsEnum ? Enum.Parse(type, method_and_argument[1]) : Convert.ChangeType(method_and_argument[1], type, CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            // Every parameter after the first, and the first when nothing was
                            // typed, gets its declared default or null.
                            arguments[i] = parameters[i].HasDefaultValue ? parameters[i].DefaultValue : null;
                        }
                    }
                    method.Invoke(component, arguments);
                    return;
                }
            }
            throw new ArgumentException("no method " + method_and_argument[0] + " on " + target.name);
        }

        /// <summary>
        /// The object and the active objects under it, one a line: texts, button colours, the
        /// size of the texture each image or material holds, and a video player's URL and state.
        /// </summary>
        private static void Show(GameObject target, int depth, StringBuilder shown)
        {
            shown.Append(new string(' ', depth * 2)).Append(target.name);
            // Only the object the command names can print as hidden: children are entered only
            // when activeSelf, and an active child of an object active in the hierarchy is active
            // too, so inactive children are left out entirely.
            if (!target.activeInHierarchy)
            {
                shown.AppendLine(" (hidden)");
                return;
            }
            foreach (Component component in target.GetComponents<Component>())
            {
                if (component is Text text) { shown.Append(" text=\"" + text.text + "\""); }
                if (component is InputField input) { shown.Append(" input=\"" + input.text + "\""); }
                if (component is TMP_Text tmp_text) { shown.Append(" text=\"" + tmp_text.text + "\""); }
                if (component is TMP_InputField tmp_input) { shown.Append(" input=\"" + tmp_input.text + "\""); }
                if (component is Image image) { shown.Append(" color=" + ColorName(image.color)); }
                if (component is RawImage raw_image && raw_image.texture != null) { shown.Append(" texture=" + raw_image.texture.width + "x" + raw_image.texture.height); }
                if (component is Renderer renderer && renderer.material.mainTexture != null) { shown.Append(" texture=" + renderer.material.mainTexture.width + "x" + renderer.material.mainTexture.height); }
                // A player with no URL prints nothing; with one it reports playing, paused or,
                // failing both, stopped.
                if (component is VideoPlayer video && !string.IsNullOrEmpty(video.url)) { shown.Append(" video=" + video.url + (video.isPlaying ? " playing" : video.isPaused ? " paused" : " stopped")); }
            }
            shown.AppendLine();
            foreach (Transform child in target.transform)
            {
                if (child.gameObject.activeSelf)
                {
                    Show(child.gameObject, depth + 1, shown);
                }
            }
        }

        private static string ColorName(Color color)
        {
            if (color == Color.green) { return "green"; }
            if (color == Color.grey) { return "grey"; }
            if (color == Color.red) { return "red"; }
            if (color == Color.white) { return "white"; }
            // Colours other than the four presets above print as their components with up to two
            // decimals, for example (0.5,0.25,1,1).
            return string.Format(CultureInfo.InvariantCulture, "({0:0.##},{1:0.##},{2:0.##},{3:0.##})", color.r, color.g, color.b, color.a);
        }
    }
}
