using System.Globalization;

namespace ZentaRel
{
    public static class Utils
    {
        /// <summary>
        /// The current language's text for a key; the key itself where no text is given.
        /// </summary>
        public static string GetLangText(string key)
        {
            return Properties.Resources.ResourceManager.GetString(key, CultureInfo.CurrentUICulture) ?? key;
        }
    }
}
