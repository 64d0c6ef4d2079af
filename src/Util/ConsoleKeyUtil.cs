using System;
using System.Text;

namespace ZenneLix.Util
{
    public static class ConsoleKeyUtil
    {
        /// <summary>
        /// Reads keys without echo until Enter; Backspace takes the last key back.
        /// </summary>
        public static string ReadPassword()
        {
            StringBuilder password = new StringBuilder();
            while (true)
            {
                ConsoleKeyInfo key = Console.ReadKey(true);
                if (key.Key == ConsoleKey.Enter)
                    break;
                if (key.Key == ConsoleKey.Backspace)
                {
                    if (password.Length > 0)
                        password.Length--;
                }
                else
                {
                    password.Append(key.KeyChar);
                }
            }
            Console.WriteLine();
            return password.ToString();
        }
    }
}
