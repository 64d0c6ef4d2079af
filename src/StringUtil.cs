using System.Collections.Generic;
using System.Text;

namespace ZenneLix
{
    public static class StringUtil
    {
        /// <summary>
        /// Splits on spaces; a double-quoted part is one word without its quotes, and empty words
        /// are dropped. For example, "put \"my file.txt\" /in" gives ["put", "my file.txt", "/in"].
        /// </summary>
        public static List<string> ParseParams(string text)
        {
            List<string> list = new List<string>();
            StringBuilder word = new StringBuilder();
            bool quoted = false;
            foreach (char c in text)
            {
                if (c == '"')
                {
                    quoted = !quoted;
                }
                else if (c == ' ' && !quoted)
                {
                    if (word.Length > 0)
                        list.Add(word.ToString());
                    word.Clear();
                }
                else
                {
                    word.Append(c);
                }
            }
            if (word.Length > 0)
                list.Add(word.ToString());

            return list;
        }

        /// <summary>
        /// Returns 0 when the text is not a whole number.
        /// </summary>
        public static int StrToInt(string text)
        {
            int number;
            int.TryParse(text, out number);
            return number;
        }
    }
}
