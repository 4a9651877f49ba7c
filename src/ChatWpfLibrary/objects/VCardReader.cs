using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ChatWpfLibrary.objects
{
    /// <summary>
    /// Reads the name, the first telephone and the photo of a .vcf file (vCard 2.1, 3.0 and 4.0)
    /// </summary>
    public class VCardReader
    {
        private readonly string path;

        public VCardReader(string path)
        {
            this.path = path;
        }

        public ContactInfo GetContact()
        {
            var contact = new ContactInfo();

            string text;
            try
            {
                text = File.ReadAllText(path);
            }
            catch (Exception)
            {
                return contact;
            }

            bool hasTelephone = false;
            foreach (var line in Unfold(text))
            {
                int colon = line.IndexOf(':');
                if (colon < 0)
                {
                    continue;
                }

                // "group.NAME;PARAM=..;PARAM=..:value"
                var parameters = line.Substring(0, colon).Split(';');
                var name = parameters[0].Substring(parameters[0].LastIndexOf('.') + 1).ToUpperInvariant();
                var value = line.Substring(colon + 1);

                if (name == "END" && value.Trim().ToUpperInvariant() == "VCARD")
                {
                    break;
                }
                else if (name == "FN")
                {
                    contact.FormattedName = Unescape(value);
                }
                else if (name == "TEL" && !hasTelephone)
                {
                    hasTelephone = true;
                    contact.Telephone = value.StartsWith("tel:", StringComparison.OrdinalIgnoreCase) ? value.Substring(4) : Unescape(value);
                }
                else if (name == "PHOTO" && contact.Image == null)
                {
                    contact.Image = GetPhoto(parameters, value);
                }
            }

            return contact;
        }

        /// <summary>
        /// The logical lines of the card: a line that starts with a space or a tab continues the one before it
        /// </summary>
        private static List<string> Unfold(string text)
        {
            var lines = new List<string>();
            foreach (var line in text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n'))
            {
                if (line.Length > 0 && (line[0] == ' ' || line[0] == '\t') && lines.Count > 0)
                {
                    lines[lines.Count - 1] += line.Substring(1);
                }
                else
                {
                    lines.Add(line);
                }
            }
            return lines;
        }

        /// <summary>
        /// The bytes of an inline photo: "data:image/jpeg;base64,..." (vCard 4) or ENCODING=b / ENCODING=BASE64 (vCard 3 and 2.1).
        /// Null for a photo given by URL or that is not valid base64.
        /// </summary>
        private static byte[] GetPhoto(string[] parameters, string value)
        {
            string data = null;

            if (value.StartsWith("data:", StringComparison.OrdinalIgnoreCase))
            {
                int comma = value.IndexOf(',');
                if (comma > 0 && value.Substring(0, comma).EndsWith(";base64", StringComparison.OrdinalIgnoreCase))
                {
                    data = value.Substring(comma + 1);
                }
            }
            else
            {
                for (int i = 1; i < parameters.Length; i++)
                {
                    var parameter = parameters[i].Trim().ToUpperInvariant();
                    if (parameter == "ENCODING=B" || parameter == "ENCODING=BASE64" || parameter == "BASE64")
                    {
                        data = value;
                    }
                }
            }

            if (string.IsNullOrWhiteSpace(data))
            {
                return null;
            }

            try
            {
                return Convert.FromBase64String(data.Trim());
            }
            catch (FormatException)
            {
                return null;
            }
        }

        /// <summary>
        /// A text value without the vCard escapes (\n, \, \; \\)
        /// </summary>
        private static string Unescape(string value)
        {
            var result = new StringBuilder();
            for (int i = 0; i < value.Length; i++)
            {
                if (value[i] == '\\' && i + 1 < value.Length)
                {
                    i++;
                    result.Append(value[i] == 'n' || value[i] == 'N' ? '\n' : value[i]);
                }
                else
                {
                    result.Append(value[i]);
                }
            }
            return result.ToString();
        }
    }
}
