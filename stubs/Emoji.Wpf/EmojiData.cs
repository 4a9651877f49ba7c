// Stand-in for the Emoji.Wpf package (not served by the NuGet registry here): only EmojiData.MatchOne,
// a Regex that matches one emoji at the start of a string.
// .NET strings are UTF-16, so emoji above U+FFFF are written as surrogate pairs:
// \uD83C[\uDF00-\uDFFF] is U+1F300-U+1F3FF, \uD83D[\uDC00-\uDFFF] is U+1F400-U+1F7FF, \uD83E[\uDC00-\uDEFF] is U+1F800-U+1FAFF.
using System.Text.RegularExpressions;

namespace Emoji.Wpf
{
    public static class EmojiData
    {
        // One pictographic code point: the main emoji blocks, then the common BMP ones (©, ®, ‼, ⁉, ™, ℹ, arrows,
        // ⌚, ⌛, ⌨, ⏏, ⏩-⏳, ⏸-⏺, Ⓜ, ▪, ▫, ▶, ◀, ◻-◾, U+2600-U+27BF, ⤴, ⤵, ⬅-⬇, ⬛, ⬜, ⭐, ⭕, 〰, 〽, ㊗, ㊙).
        private const string Pictograph =
            @"(?:\uD83C[\uDF00-\uDFFF]|\uD83D[\uDC00-\uDFFF]|\uD83E[\uDC00-\uDEFF]" +
            @"|[\u00A9\u00AE\u203C\u2049\u2122\u2139\u2194-\u2199\u21A9\u21AA\u231A\u231B\u2328\u23CF\u23E9-\u23F3\u23F8-\u23FA" +
            @"\u24C2\u25AA\u25AB\u25B6\u25C0\u25FB-\u25FE\u2600-\u27BF\u2934\u2935\u2B05-\u2B07\u2B1B\u2B1C\u2B50\u2B55\u3030\u303D\u3297\u3299])";

        // A pictograph with its optional variation selector U+FE0F and skin-tone modifier U+1F3FB-U+1F3FF.
        private const string Element = Pictograph + @"\uFE0F?(?:\uD83C[\uDFFB-\uDFFF])?";

        // Two regional indicators U+1F1E6-U+1F1FF.
        private const string Flag = @"\uD83C[\uDDE6-\uDDFF]\uD83C[\uDDE6-\uDDFF]";

        // A digit, # or * with the optional U+FE0F and the combining keycap U+20E3.
        private const string Keycap = @"[0-9#*]\uFE0F?\u20E3";

        public static Regex MatchOne { get; } = new Regex("^(?:" + Flag + "|" + Keycap + "|" + Element + @"(?:\u200D" + Element + ")*)");
    }
}
