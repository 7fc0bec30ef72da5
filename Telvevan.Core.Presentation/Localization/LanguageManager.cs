using System;
using System.ComponentModel;
using System.Globalization;
using Telvevan.Core;

namespace Telvevan.FSConnect.Localization
{
    /// <summary>Display languages of the desktop (setting "DisplayLanguage" holds the name); each has a culture.</summary>
    public enum Language
    {
        [Description("中文")] Chinese,
        [Description("English")] English,
    }

    public interface ILanguageManager
    {
        /// <summary>The language the program was started in.</summary>
        Language CurrentLanguage { get; }
        CultureInfo GetCulture(Language language);
        /// <summary>The language of a culture name such as "zh-CHS" or "en-US".</summary>
        Language GetLanguage(string cultureName);
    }

    public class LanguageManager : ILanguageManager
    {
        public LanguageManager(IConfiguration configuration)
        {
            CurrentLanguage = configuration.GetEnumValue<Language>("DisplayLanguage");
        }

        public Language CurrentLanguage { get; }

        public CultureInfo GetCulture(Language language) => new CultureInfo(language == Language.Chinese ? "zh-CHS" : "en-US");

        public Language GetLanguage(string cultureName) =>
            cultureName != null && cultureName.StartsWith("zh", StringComparison.OrdinalIgnoreCase) ? Language.Chinese : Language.English;
    }
}
