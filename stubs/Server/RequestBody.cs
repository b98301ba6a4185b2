// Replacement of the app's REST server for local runs and tests: reading request bodies (JSON,
// and multipart/form-data with files, parsed binary-safe).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace ServerReplacement
{
    public class UploadedFile
    {
        public string field_name, file_name, content_type;
        public byte[] data;
    }

    /// <summary>
    /// A request body as fields and files. A JSON object body gives its properties as fields; a
    /// multipart "data" part holding JSON is merged in as fields.
    /// </summary>
    public class RequestBody
    {
        public JObject fields = new JObject();
        public List<UploadedFile> files = new List<UploadedFile>();

        public string GetString(string name)
        {
            JToken token = fields[name];
            if (token == null || token.Type == JTokenType.Null)
                return null;
            return token.Type == JTokenType.String ? (string)token : token.ToString(Newtonsoft.Json.Formatting.None);
        }

        public double GetDouble(string name)
        {
            double value;
            return double.TryParse(GetString(name), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : 0;
        }

        public bool GetBool(string name, bool default_value)
        {
            bool value;
            return bool.TryParse(GetString(name), out value) ? value : default_value;
        }

        /// <summary>
        /// Throws FormatException when the body does not parse as its content type says.
        /// </summary>
        public static RequestBody Parse(string content_type, byte[] body)
        {
            RequestBody parsed = new RequestBody();
            content_type = content_type ?? string.Empty;
            if (content_type.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase))
            {
                string boundary = HeaderParameter(content_type, "boundary");
                if (string.IsNullOrEmpty(boundary))
                    throw new FormatException("multipart body without boundary");
                parsed.ParseMultipart(body, boundary);
            }
            else
            {
                parsed.MergeJson(Encoding.UTF8.GetString(body));
            }
            return parsed;
        }

        void MergeJson(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return;
            JToken json;
            try
            {
                json = JToken.Parse(text);
            }
            catch (Newtonsoft.Json.JsonException e)
            {
                throw new FormatException("JSON parse error - " + e.Message);
            }
            if (json.Type != JTokenType.Object)
                throw new FormatException("JSON body must be an object");
            fields.Merge(json);
        }

        void ParseMultipart(byte[] body, string boundary)
        {
            byte[] first_delimiter = Encoding.ASCII.GetBytes("--" + boundary);
            byte[] delimiter = Encoding.ASCII.GetBytes("\r\n--" + boundary);
            int position = IndexOf(body, first_delimiter, 0);
            if (position < 0)
                throw new FormatException("multipart boundary not found");
            position += first_delimiter.Length;
            // After each delimiter: "--" closes the body, else a line end, headers, a blank line, content.
            while (!(position + 1 < body.Length && body[position] == '-' && body[position + 1] == '-'))
            {
                int header_end = IndexOf(body, new byte[] { 13, 10, 13, 10 }, position);
                int content_end = header_end < 0 ? -1 : IndexOf(body, delimiter, header_end + 4);
                if (content_end < 0)
                    throw new FormatException("multipart part not closed");
                string headers = Encoding.UTF8.GetString(body, position, header_end - position);
                byte[] content = body.AsSpan(header_end + 4, content_end - header_end - 4).ToArray();
                string disposition = Regex.Match(headers, @"^Content-Disposition:(.*)$", RegexOptions.IgnoreCase | RegexOptions.Multiline).Groups[1].Value;
                string part_type = Regex.Match(headers, @"^Content-Type:(.*)$", RegexOptions.IgnoreCase | RegexOptions.Multiline).Groups[1].Value.Trim();
                string field_name = HeaderParameter(disposition, "name");
                string file_name = HeaderParameter(disposition, "filename");
                if (file_name != null)
                    files.Add(new UploadedFile { field_name = field_name, file_name = file_name, content_type = part_type, data = content });
                else if (field_name == "data")
                    MergeJson(Encoding.UTF8.GetString(content));
                position = content_end + delimiter.Length;
            }
        }

        /// <summary>
        /// A parameter of a header value, quoted (name="x") or not (name=x).
        /// </summary>
        public static string HeaderParameter(string header_value, string parameter)
        {
            Match match = Regex.Match(header_value ?? string.Empty, @"(?:^|;)\s*" + parameter + @"\s*=\s*(?:""([^""]*)""|([^;\s]*))", RegexOptions.IgnoreCase);
            if (!match.Success)
                return null;
            return match.Groups[1].Success ? match.Groups[1].Value : match.Groups[2].Value;
        }

        static int IndexOf(byte[] haystack, byte[] needle, int start)
        {
            int found = haystack.AsSpan(start).IndexOf(needle);
            return found < 0 ? -1 : start + found;
        }
    }
}
