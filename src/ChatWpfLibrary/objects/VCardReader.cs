using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace ChatWpfLibrary.objects
{
    /// <summary>
    /// Reads the name (FN, else given and family name of N), the first telephone and the photo of a .vcf file (vCard 2.1, 3.0 and 4.0)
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
            string structuredName = null;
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
                if (IsQuotedPrintable(line))
                {
                    value = DecodeQuotedPrintable(parameters, value);
                }

                if (name == "END" && value.Trim().ToUpperInvariant() == "VCARD")
                {
                    break;
                }
                else if (name == "FN")
                {
                    contact.FormattedName = Unescape(value);
                }
                else if (name == "N")
                {
                    structuredName = value;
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

            if (contact.FormattedName.Length == 0 && structuredName != null)
            {
                // N is "family;given;additional;prefixes;suffixes": the name is "given family"
                var names = structuredName.Split(';');
                contact.FormattedName = (names.Length > 1 ? Unescape(names[1]) + " " + Unescape(names[0]) : Unescape(names[0])).Trim();
            }

            return contact;
        }

        /// <summary>
        /// The logical lines of the card: a line that starts with a space or a tab continues the one before it,
        /// and so does any line after a quoted-printable one that ends with "=" (a soft line break, vCard 2.1)
        /// </summary>
        private static List<string> Unfold(string text)
        {
            var lines = new List<string>();
            foreach (var line in text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n'))
            {
                var last = lines.Count > 0 ? lines[lines.Count - 1] : "";
                if (last.EndsWith("=") && IsQuotedPrintable(last))
                {
                    lines[lines.Count - 1] = last.Substring(0, last.Length - 1) + line;
                }
                else if (line.Length > 0 && (line[0] == ' ' || line[0] == '\t') && lines.Count > 0)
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
        /// The parameters of the line (before its first ":") ask for quoted-printable: ENCODING=QUOTED-PRINTABLE or QUOTED-PRINTABLE (vCard 2.1)
        /// </summary>
        private static bool IsQuotedPrintable(string line)
        {
            int colon = line.IndexOf(':');
            return colon > 0 && line.Substring(0, colon).ToUpperInvariant().Contains("QUOTED-PRINTABLE");
        }

        /// <summary>
        /// A quoted-printable value: "=XX" is the byte XX of the text in the card's CHARSET (UTF-8 when it has none or one not known)
        /// </summary>
        private static string DecodeQuotedPrintable(string[] parameters, string value)
        {
            Encoding encoding = Encoding.UTF8;
            for (int i = 1; i < parameters.Length; i++)
            {
                var parameter = parameters[i].Trim();
                if (parameter.StartsWith("CHARSET=", StringComparison.OrdinalIgnoreCase))
                {
                    try
                    {
                        var charset = parameter.Substring(8);
                        encoding = CodePagesEncodingProvider.Instance.GetEncoding(charset) ?? Encoding.GetEncoding(charset);
                    }
                    catch (ArgumentException)
                    {
                    }
                }
            }

            var bytes = new List<byte>();
            for (int i = 0; i < value.Length; i++)
            {
                if (value[i] == '=' && i + 2 < value.Length && byte.TryParse(value.Substring(i + 1, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out byte b))
                {
                    bytes.Add(b);
                    i += 2;
                }
                else
                {
                    bytes.AddRange(encoding.GetBytes(value[i].ToString()));
                }
            }
            return encoding.GetString(bytes.ToArray());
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
