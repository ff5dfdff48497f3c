/*
 * Keeps the fixed table of supported interface languages and works out which one is in use. The
 * choice comes from language_config.json next to the program when it names a known code, then from
 * the current UI culture, then English; every call rereads the file. Translations are looked up by
 * key in the application's resources, and the flag image and flag code follow the chosen language.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using VPN.model;

namespace VPN.common
{
    public class LanguageHelper
    {
        /// <summary>
        /// Created on the first call to Instance and kept for the process.
        /// </summary>
        private static LanguageHelper _instance;
        private readonly string configFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "language_config.json");
        /// <summary>
        /// Keyed by the code that is saved and returned; the codes field holds a region-tagged
        /// culture name such as zh-CN.
        /// </summary>
        private readonly Dictionary<string, LanguageBean> languageList = new Dictionary<string, LanguageBean>
        {
            { "zh", new LanguageBean { flag = "cn", code = "zh", label = "中文", codes = "zh-CN" } },
            { "en", new LanguageBean { flag = "us", code = "en", label = "English", codes = "en-US" } },
            { "th", new LanguageBean { flag = "th", code = "th", label = "ไทย", codes = "th-TH" } },
            { "ja", new LanguageBean { flag = "jp", code = "ja", label = "日本語", codes = "ja-JP" } },
            { "ar", new LanguageBean { flag = "sa", code = "ar", label = "العربية", codes = "ar-SA" } },
            { "ru", new LanguageBean { flag = "ru", code = "ru", label = "Русский", codes = "ru-RU" } },
            { "zh-Hant", new LanguageBean { flag = "tw", code = "zh-Hant", label = "繁體中文", codes = "zh-TW" } },
            { "fr", new LanguageBean { flag = "fr", code = "fr", label = "Français", codes = "fr-FR" } },
            { "id", new LanguageBean { flag = "id", code = "id", label = "Indonesia", codes = "id-ID" } },
            { "vi", new LanguageBean { flag = "vn", code = "vi", label = "Tiếng Việt", codes = "vi-VN" } },
            { "de", new LanguageBean { flag = "de", code = "de", label = "Deutsch", codes = "de-DE" } },
            { "nl", new LanguageBean { flag = "nl", code = "nl", label = "Nederlands", codes = "nl-NL" } },
            { "fi", new LanguageBean { flag = "fi", code = "fi", label = "Suomi", codes = "fi-FI" } },
            { "it", new LanguageBean { flag = "it", code = "it", label = "Italiano", codes = "it-IT" } },
            { "no", new LanguageBean { flag = "no", code = "no", label = "Norsk", codes = "no-NO" } },
            { "pt", new LanguageBean { flag = "pt", code = "pt", label = "Português", codes = "pt-PT" } },
            { "ko", new LanguageBean { flag = "kr", code = "ko", label = "한국어", codes = "ko-KR" } },
        };

        private LanguageHelper()
        {

        }

        public static LanguageHelper Instance()
        {
            if (_instance == null)
            {
                _instance = new LanguageHelper();
            }
            return _instance;
        }

        public Dictionary<string, LanguageBean> GetLanguageList()
        {
            return languageList;
        }

        public string GetSelectedLanguage()
        {
            if (File.Exists(configFile))
            {
                try
                {
                    var config = JsonSerializer.Deserialize<LanguageConfig>(File.ReadAllText(configFile));
                    // A file without LanguageCode makes ContainsKey throw on null, which the catch
                    // turns into the culture fallback, just as with an unreadable or malformed
                    // file.
                    if (config != null && languageList.ContainsKey(config.LanguageCode))
                    {
                        return config.LanguageCode;
                    }
                }
                catch { }
            }

            string currentCulture = CultureInfo.CurrentUICulture.Name;
            // Only a full culture name that matches a key counts here; since the keys are mostly
            // bare language codes, cultures such as fr-CA or zh-TW fall through to the two-letter
            // test below and give fr and zh.
            if (languageList.ContainsKey(currentCulture))
            {
                return currentCulture;
            }
            string currentLanguage = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
            if (languageList.ContainsKey(currentLanguage))
            {
                return currentLanguage;
            }
            return "en";
        }
        public string GetTranslation(string key)
        {
            try
            {
                // A resource that is missing or not a string, or any error such as there being no
                // current Application, yields the key itself.
                if (Application.Current.Resources.Contains(key))
                {
                    return Application.Current.Resources[key] as string ?? key;
                }
            }
            catch { }
            return key;
        }

        public void SetSelectedLanguage(string languageCode)
        {
            var config = new LanguageConfig { LanguageCode = languageCode };
            try
            {
                // The code is written without checking it against the list, and an unknown code is
                // ignored on the next read. Write errors are swallowed, so the choice is simply
                // not kept.
                File.WriteAllText(configFile, JsonSerializer.Serialize(config));
            }
            catch { }
        }

        public ImageSource GetLanguageImage()
        {
            string selectedLanguage = GetSelectedLanguage();
            string flag = languageList.ContainsKey(selectedLanguage) ? languageList[selectedLanguage].flagPath : languageList["en"].flagPath;
            // The flag path is resolved as a pack URI inside the application's own resources.
            return new BitmapImage(new Uri($"pack://application:,,,/{flag}", UriKind.Absolute));
        }

        public string GetCurrentFlag()
        {
            string currentCode = GetSelectedLanguage();
            if (languageList.TryGetValue(currentCode, out var languageBean))
            {
                return languageBean.flag;
            }
            return languageList["en"].flag;
        }
        private class LanguageConfig
        {
            public string LanguageCode { get; set; }
        }
    }
}
