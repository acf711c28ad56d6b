using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace RenroLor.lang
{
    /// <summary>
    /// Texts from lang/&lt;code&gt;.json beside the exe, in the language that the start code and the
    /// settings window hand over. A key the file lacks comes back as the key itself.
    /// </summary>
    public static class Translate
    {
        public const string DefaultLanguage = "en_US";

        private static readonly string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "lang");

        private static Dictionary<string, string> texts;

        public static void SetLanguage(string code)
        {
            string file = Path.Combine(folder, (code ?? DefaultLanguage) + ".json");
            if (!File.Exists(file))
                file = Path.Combine(folder, DefaultLanguage + ".json");
            texts = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(file));
        }

        /// <summary>
        /// The language codes that have a file in lang/.
        /// </summary>
        public static List<string> GetLanguages()
        {
            return Directory.GetFiles(folder, "*.json").Select(Path.GetFileNameWithoutExtension).ToList();
        }

        public static string GetTranslation(string key, params object[] args)
        {
            if (texts == null)
                SetLanguage(DefaultLanguage);
            string text;
            if (!texts.TryGetValue(key, out text))
                return key;
            return args.Length == 0 ? text : string.Format(text, args);
        }
    }
}
