namespace FusionClientApp
{
    public static class StringExtensions
    {
        /// <summary>
        /// The trimmed text, or string.Empty for null.
        /// </summary>
        public static string TrimOrDefault(this string value)
        {
            return value == null ? string.Empty : value.Trim();
        }

        /// <summary>
        /// The first length characters.
        /// </summary>
        public static string Left(this string value, int length)
        {
            return value.Substring(0, length);
        }
    }
}
