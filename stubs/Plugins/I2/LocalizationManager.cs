// Stand-in for I2 Localization's LocalizationManager. The languages and terms come from the terms
// file Resources/I2Languages.csv: a header row "Term,Name [code],...", then one row a term with its
// text in each language. The chosen language is kept in PlayerPrefs under "I2 Language", as I2
// keeps it; without one the first language of the file is used. A missing term translates to null.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        private static List<string> languages;
        private static List<string> codes;
        private static Dictionary<string, string[]> terms;
        private static int current = -1;

        public static string CurrentLanguage
        {
            get { Load(); return current < 0 ? string.Empty : languages[current]; }
            set { Load(); Select(languages.IndexOf(value)); }
        }

        public static string CurrentLanguageCode
        {
            get { Load(); return current < 0 ? string.Empty : codes[current]; }
            set { Load(); Select(codes.IndexOf(value)); }
        }

        public static List<string> GetAllLanguages()
        {
            Load();
            return new List<string>(languages);
        }

        public static List<string> GetAllLanguagesCode()
        {
            Load();
            return new List<string>(codes);
        }

        public static string GetTranslation(string Term)
        {
            Load();
            string[] texts;
            if (current < 0 || Term == null || !terms.TryGetValue(Term, out texts) || string.IsNullOrEmpty(texts[current]))
            {
                return null;
            }
            return texts[current];
        }

        /// <summary>
        /// Picking a language here only stores the index and the PlayerPrefs entry; I2 also
        /// refreshes every localized component and raises its localize event, which this stub never
        /// does.
        /// </summary>
        private static void Select(int index)
        {
            if (index < 0) return;
            current = index;
            PlayerPrefs.SetString("I2 Language", languages[index]);
        }

        private static void Load()
        {
            if (terms != null) return;
            terms = new Dictionary<string, string[]>();
            languages = new List<string>();
            codes = new List<string>();
            TextAsset file = Resources.Load<TextAsset>("I2Languages");
            List<List<string>> rows = ReadCsv(file == null ? string.Empty : file.text);
            for (int i = 1; rows.Count > 0 && i < rows[0].Count; i++)
            {
                // "English [en]": the name, then the code in brackets.
                string header = rows[0][i];
                int open = header.IndexOf('[');
                languages.Add(open < 0 ? header.Trim() : header.Substring(0, open).Trim());
                codes.Add(open < 0 ? string.Empty : header.Substring(open + 1).TrimEnd(']', ' '));
            }
            for (int r = 1; r < rows.Count; r++)
            {
                string[] texts = new string[languages.Count];
                for (int i = 0; i < texts.Length; i++)
                {
                    texts[i] = i + 1 < rows[r].Count ? rows[r][i + 1] : string.Empty;
                }
                terms[rows[r][0]] = texts;
            }
            current = languages.IndexOf(PlayerPrefs.GetString("I2 Language", string.Empty));
            if (current < 0 && languages.Count > 0) current = 0;
        }

        // Comma-separated cells; a quoted cell may hold commas, line breaks and doubled quotes.
        private static List<List<string>> ReadCsv(string text)
        {
            List<List<string>> rows = new List<List<string>>();
            List<string> row = new List<string>();
            StringBuilder cell = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i <= text.Length; i++)
            {
                char c = i < text.Length ? text[i] : '\n';
                if (quoted)
                {
                    if (c != '"') cell.Append(c);
                    else if (i + 1 < text.Length && text[i + 1] == '"') cell.Append(text[++i]);
                    else quoted = false;
                }
                else if (c == '"') quoted = true;
                else if (c == ',' || c == '\n')
                {
                    row.Add(cell.ToString());
                    cell.Length = 0;
                    if (c == '\n')
                    {
                        if (row.Count > 1 || row[0].Length > 0) rows.Add(row);
                        row = new List<string>();
                    }
                }
                else if (c != '\r') cell.Append(c);
            }
            return rows;
        }
    }
}
