// Stand-in for the maker's Languages library: the string table of one culture.
namespace Languages
{
    public class Language
    {
        private readonly Dictionary<string, string> strings;

        public Language(Dictionary<string, string> strings)
        {
            this.strings = strings;
        }

        /// <summary>
        /// The text of the key in this culture, or the key itself when the table does not have it.
        /// </summary>
        public string GetString(string key)
        {
            if (strings.TryGetValue(key, out string text))
                return text;
            return key;
        }
    }
}
