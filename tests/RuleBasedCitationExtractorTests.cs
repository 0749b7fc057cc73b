namespace CitationParser.Tests
{
    using System.Collections.Generic;
    using BLL.ETL;
    using Common;
    using Common.TextMatch;
    using DO.ETL;
    using Xunit;

    public class RuleBasedCitationExtractorTests
    {
        [Fact]
        public void Parse_FullCitation_GivesEachField()
        {
            Citation citation = new RuleBasedCitationExtractor().Parse(
                "Jones P. Another paper on genomics analysis tools. Genome Research. Mar 2005, vol. 15, no. 3, pp. 45-67");

            Assert.Equal("Jones P", citation.Authors);
            Assert.Equal("Another paper on genomics analysis tools", citation.Title);
            Assert.Equal("Genome Research", citation.Journal);
            Assert.Equal("Mar 2005", citation.PubDate);
            Assert.Equal("15", citation.Volume);
            Assert.Equal("3", citation.Issue);
            Assert.Equal("45-67", citation.Pages);
            Assert.Null(citation.BookTitleOrMeetingName);
        }

        [Fact]
        public void Range_OverlapsAtEndsAndIsAKeyByValue()
        {
            Assert.True(new Range<int>(0, 5).OverlapWith(new Range<int>(5, 9)));
            Assert.False(new Range<int>(0, 5).OverlapWith(new Range<int>(6, 9)));
            Assert.Equal(new Range<int>(0, 9), new Range<int>(4, 9).Union(new Range<int>(0, 5)));
            Assert.True(new Dictionary<Range<int>, int>() { { new Range<int>(1, 2), 0 } }.ContainsKey(new Range<int>(1, 2)));
        }

        [Fact]
        public void GetCitationPhraseRanges_EndsPhrasesAtMarksBeforeSpace()
        {
            Dictionary<int, Range<int>> phrases = SentenceBoundaryUtil.GetCitationPhraseRanges("Smith J. Genome Res. 2005?! A 1.5 study");

            Assert.Equal(new[] { 0, 1, 2, 3 }, phrases.Keys);
            Assert.Equal(new[] { new Range<int>(0, 7), new Range<int>(9, 19), new Range<int>(21, 26), new Range<int>(28, 39) }, phrases.Values);
        }
    }
}
