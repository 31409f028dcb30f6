using System;
using System.Text;

namespace Quarizo
{
    /// <summary>
    /// Console helpers.
    /// </summary>
    public static class ConsoleUtils
    {
        /// <summary>
        /// Prompts and reads a line without echoing it. Insecure: the secret ends in a plain string.
        /// With redirected input the line is read as it is.
        /// </summary>
        public static string ReadSecretInsecure(string prompt)
        {
            Console.Error.Write(prompt);
            if (Console.IsInputRedirected)
            {
                return Console.In.ReadLine();
            }
            var secret = new StringBuilder();
            while (true)
            {
                ConsoleKeyInfo key = Console.ReadKey(true);
                if (key.Key == ConsoleKey.Enter)
                {
                    break;
                }
                if (key.Key == ConsoleKey.Backspace)
                {
                    if (secret.Length > 0)
                    {
                        secret.Length--;
                    }
                    continue;
                }
                secret.Append(key.KeyChar);
            }
            Console.Error.WriteLine();
            return secret.ToString();
        }
    }
}
