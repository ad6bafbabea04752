// Stands in for the Windows Runtime: Windows.Globalization.Fonts.
namespace Windows.Globalization.Fonts
{
    /// <summary>The fonts for a language: one plain family for every language.</summary>
    public sealed class LanguageFontGroup
    {
        private const string Family = "Segoe UI";

        public LanguageFontGroup(string languageTag)
        {
            UITitleFont = new LanguageFont(Family);
            UITextFont = new LanguageFont(Family);
        }

        public LanguageFont UITitleFont { get; }

        public LanguageFont UITextFont { get; }
    }

    public sealed class LanguageFont
    {
        internal LanguageFont(string fontFamily)
        {
            FontFamily = fontFamily;
        }

        public string FontFamily { get; }
    }
}
