/*
 * Looks up translated text by key in a key=value table embedded in the assembly, loaded once on
 * first use.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Torrimex.Toolkit.LanguageTranslation
{
    /// <summary>
    /// Translated strings, read from the Strings.txt resource (key=value lines).
    /// </summary>
    public static class LT
    {
        /// <summary>
        /// Lazy in its default mode runs Load only once, on the first Get, even when several
        /// threads call together.
        /// </summary>
        private static readonly Lazy<Dictionary<string, string>> _Strings = new Lazy<Dictionary<string, string>>(Load);

        /// <summary>
        /// The text of the key; the key itself when unknown.
        /// </summary>
        public static string Get(string key)
        {
            string text;
            return _Strings.Value.TryGetValue(key, out text) ? text : key;
        }

        private static Dictionary<string, string> Load()
        {
            Dictionary<string, string> strings = new Dictionary<string, string>();
            using (Stream s = typeof(LT).Assembly.GetManifestResourceStream("Torrimex.Toolkit.LanguageTranslation.Strings.txt"))
            {
                // Without the resource the table stays empty and every Get returns its key
                // unchanged.
                if (s == null)
                {
                    return strings;
                }
                using (StreamReader reader = new StreamReader(s))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        int eq = line.IndexOf('=');
                        // The '#' test runs before trimming, so only lines with '#' in the first
                        // column count as comments; a later duplicate key wins.
                        if (eq > 0 && !line.StartsWith("#"))
                        {
                            strings[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                        }
                    }
                }
            }
            return strings;
        }
    }
}
