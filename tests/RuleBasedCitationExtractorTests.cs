/*
 * Checks the rule-based extractor on single citations, its test for several citations in one text,
 * and the Range and phrase-splitting helpers it builds on. Each case feeds one fixed string and
 * compares exact outputs, so the expected values below are traced through the code they test.
 */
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

        /// <summary>
        /// Each case names one Citation property and the value it must hold. The cases cover a date
        /// with a day, digits inside a title, a bare volume after the year, and pages followed by
        /// an ISBN.
        /// </summary>
        [Theory]
        [InlineData("Smith J. Trends since 1990 in molecular biology research. Nature. Mar 5, 2001;12(3):45-67", "PubDate", "Mar 5, 2001")]
        [InlineData("Wu T. Rule based parsing of 3 reference styles. 12(3):45-67", "Title", "Rule based parsing of 3 reference styles")]
        [InlineData("Jones P. Another paper on genomics analysis tools. Genome Research, 2005, 15", "Volume", "15")]
        [InlineData("Jones P. Another paper on genomics analysis tools. Genome Research. 2005, 15(3):45-67. ISBN 9781234567897", "Pages", "45-67")]
        public void Parse_KeepsField(string text, string field, string expected)
        {
            Citation citation = new RuleBasedCitationExtractor().Parse(text);

            // Reads the property by name through reflection; a misspelled name makes GetProperty
            // return null and the call throws.
            Assert.Equal(expected, typeof(Citation).GetProperty(field).GetValue(citation));
        }

        /// <summary>
        /// The first two texts hold two citations each, split by ';' or by a new author after a
        /// year. The third is one citation with two comma-separated authors.
        /// </summary>
        [Theory]
        [InlineData("Smith J. Title one. Nature 2001;12:45-67; Lee K. Title two. Science 2003;5(2):1-9.", true)]
        [InlineData("Smith J. Nature 2001. Lee K. Science 2003;5(2):1-9.", true)]
        [InlineData("Smith J, Lee K. A study of rule based citation parsing. J Biol Chem. 2001;12(3):45-67.", false)]
        public void ContainsMultipleCitations(string text, bool expected)
        {
            Assert.Equal(expected, new RuleBasedCitationExtractor().ContainsMultipleCitations(text));
        }

        [Fact]
        public void Range_OverlapsAtEndsAndIsAKeyByValue()
        {
            // Ranges that only touch at 5 still overlap, because both ends are included.
            Assert.True(new Range<int>(0, 5).OverlapWith(new Range<int>(5, 9)));
            Assert.False(new Range<int>(0, 5).OverlapWith(new Range<int>(6, 9)));
            // (4,9) joined with (0,5) takes the lower start 0 and the higher end 9.
            Assert.Equal(new Range<int>(0, 9), new Range<int>(4, 9).Union(new Range<int>(0, 5)));
            // The lookup finds a different instance with equal ends, because Equals and
            // GetHashCode both go by FromValue and ToValue.
            Assert.True(new Dictionary<Range<int>, int>() { { new Range<int>(1, 2), 0 } }.ContainsKey(new Range<int>(1, 2)));
        }

        [Fact]
        public void GetCitationPhraseRanges_EndsPhrasesAtMarksBeforeSpace()
        {
            // '.' at 7 and 19 and '!' at 26 are each followed by a space, so phrases end there.
            // The '?' at 25 sits before '!' and stays inside (21,26). The '.' in "1.5" is followed
            // by a digit, so the last phrase runs to the end of the text, 39.
            Dictionary<int, Range<int>> phrases = SentenceBoundaryUtil.GetCitationPhraseRanges("Smith J. Genome Res. 2005?! A 1.5 study");

            Assert.Equal(new[] { 0, 1, 2, 3 }, phrases.Keys);
            Assert.Equal(new[] { new Range<int>(0, 7), new Range<int>(9, 19), new Range<int>(21, 26), new Range<int>(28, 39) }, phrases.Values);
        }
    }
}
