namespace DisablePELLEZOAddin
{
    static class ExtensionMethods
    {
        /// <summary>
        /// Wraps the text in double quotes, as Excel's OPEN registry values hold paths
        /// </summary>
        public static string PutInQuotes(this string s)
        {
            return "\"" + s + "\"";
        }
    }
}
