using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace Zenmetor.Localization
{
    /// <summary>
    /// The English text is the key. Translations of the current locale come from the gettext catalogue
    /// Resources/Localization/&lt;locale&gt;.po; a text it lacks comes back unchanged.
    /// </summary>
    public static class Strings
    {
        // gettext joins a context and its text with EOT.
        const char ContextSeparator = '\u0004';

        static Dictionary<string, string> _catalog;

        // The locale of the texts: always English.
        public static string Locale
        {
            get { return "en"; }
        }

        public static string GetString(string text)
        {
            if (text == null) return null;
            string translation;
            return Catalog.TryGetValue(text, out translation) ? translation : text;
        }

        public static string GetStringFormat(string format, params object[] args)
        {
            return string.Format(GetString(format), args);
        }

        public static string GetParticularString(string context, string text)
        {
            string translation;
            return Catalog.TryGetValue(context + ContextSeparator + text, out translation) ? translation : text;
        }

        static Dictionary<string, string> Catalog
        {
            get
            {
                if (_catalog == null)
                {
                    var asset = Resources.Load("Localization/" + Locale, typeof(TextAsset)) as TextAsset;
                    _catalog = asset != null ? ParsePo(asset.text) : new Dictionary<string, string>();
                }
                return _catalog;
            }
        }

        // Reads the msgctxt/msgid/msgstr entries (plural forms are not used); a string may run on over
        // further quoted lines.
        // The header (empty msgid) and untranslated entries (empty msgstr) are left out.
        static Dictionary<string, string> ParsePo(string text)
        {
            var fields = new List<KeyValuePair<string, StringBuilder>>();
            foreach (var raw in text.Split('\n'))
            {
                var line = raw.Trim();
                if (line.StartsWith("\"") && fields.Count > 0)
                    fields[fields.Count - 1].Value.Append(Unquote(line));
                else if (line.StartsWith("msg") && line.IndexOf(' ') > 0)
                {
                    int space = line.IndexOf(' ');
                    fields.Add(new KeyValuePair<string, StringBuilder>(line.Substring(0, space), new StringBuilder(Unquote(line.Substring(space + 1).Trim()))));
                }
            }

            var catalog = new Dictionary<string, string>();
            string context = null, id = null;
            foreach (var field in fields)
            {
                var value = field.Value.ToString();
                if (field.Key == "msgctxt") context = value;
                else if (field.Key == "msgid") id = value;
                else if (field.Key == "msgstr")
                {
                    if (!string.IsNullOrEmpty(id) && value.Length > 0)
                        catalog[context == null ? id : context + ContextSeparator + id] = value;
                    context = null;
                }
            }
            return catalog;
        }

        static string Unquote(string quoted)
        {
            var sb = new StringBuilder();
            for (int i = 1; i < quoted.Length - 1; i++)
            {
                char c = quoted[i];
                if (c == '\\' && i + 1 < quoted.Length - 1)
                {
                    c = quoted[++i];
                    if (c == 'n') c = '\n';
                    else if (c == 't') c = '\t';
                    else if (c == 'r') c = '\r';
                }
                sb.Append(c);
            }
            return sb.ToString();
        }
    }
}
