using System.Collections.Generic;
using System.Text.Json;

namespace belreren.Language
{
    /// <summary>The texts of the English language resource shipped in the program.</summary>
    public static class LanguageManager
    {
        private static readonly Dictionary<string, string> Values =
            JsonSerializer.Deserialize<Dictionary<string, string>>(typeof(LanguageManager).Assembly.GetManifestResourceStream("en.json"));

        /// <summary>The text of the key; the key itself when the resource lacks it.</summary>
        public static string GetLanguageValue(string key) => Values.TryGetValue(key, out var value) ? value : key;
    }
}
