namespace ZALRELIN.Localization
{
    /// <summary>
    /// Localized texts. The project ships no translations, so every key gives its default text.
    /// </summary>
    public static class ML
    {
        public static string GetText(string key, string defaultText)
        {
            return defaultText;
        }
    }
}
