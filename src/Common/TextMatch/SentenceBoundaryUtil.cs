namespace Common.TextMatch
{
    using System.Collections.Generic;

    /// <summary>
    /// Finds phrase boundaries in citation text.
    /// </summary>
    public static class SentenceBoundaryUtil
    {
        /// <summary>
        /// Splits text into phrases keyed 0, 1, 2... in order. A phrase ends at '.', '?' or '!'
        /// followed by white space or the end of the text. Each range is [start, end) in text,
        /// without leading white space or the end mark; empty phrases are dropped.
        /// </summary>
        public static Dictionary<int, Range<int>> GetCitationPhraseRanges(string text)
        {
            Dictionary<int, Range<int>> phraseRanges = new Dictionary<int, Range<int>>();
            int fromPosition = 0;
            for (int i = 0; i <= text.Length; i++)
            {
                if (i == text.Length || (".?!".IndexOf(text[i]) >= 0 && (i + 1 == text.Length || char.IsWhiteSpace(text[i + 1]))))
                {
                    while (fromPosition < i && char.IsWhiteSpace(text[fromPosition]))
                        fromPosition++;
                    if (i > fromPosition)
                        phraseRanges.Add(phraseRanges.Count, new Range<int>(fromPosition, i));
                    fromPosition = i + 1;
                }
            }
            return phraseRanges;
        }
    }
}
