/*
 * Pulls citation fields out of one free-text reference by carving the text into character ranges.
 * Parse starts with the whole text as a single Unknown range and runs a fixed series of passes:
 * each pass matches a pattern inside every Unknown range, shifts the match offsets back to
 * full-text positions, records them under a CitationField key, fills Citation properties, and cuts
 * the matches out of Unknown with Remove. Dates, years, volume, issue, page and URL passes go
 * first; then the leftover text is split at punctuation or into phrases so authors, journal and
 * title can be chosen from whole pieces. Later passes read the ranges earlier ones stored, so the
 * order of the passes matters.
 */
namespace BLL.ETL
{
    using System;
    using System.Collections.Generic;
    using System.Text.RegularExpressions;
    using Common;
    using DO.ETL;
    using DO.Workflows;
    using Common.TextMatch;
    /// <summary>
    /// Extract citation fields from plain text
    /// ref: CitationAlgorithm.rtf
    /// </summary>
    public class RuleBasedCitationExtractor
    {
       

        #region Properties

        /// <summary>
        /// Maps one-letter codes to citation field names; PopulateCitationFieldEncodings fills it
        /// in the constructor, and the setter swaps in a whole new map.
        /// </summary>
        private Dictionary<char, string> _Encodings;
        public Dictionary<char, string> Encodings
        {
            get { return _Encodings; }
            set { _Encodings = value; }
        }

        /// <summary>
        /// Groups punctuation under code letters. IsAuthorsField and TryParseNumbers flatten every
        /// group into one character list, so a character added to any group becomes a separator in
        /// the author word-count test.
        /// </summary>
        private Dictionary<char, List<char>> _StopWordsEncodings;
        public Dictionary<char, List<char>> StopWordsEncodings
        {
            get { return _StopWordsEncodings; }
            set { _StopWordsEncodings = value; }
        }




        #endregion

        #region Patterns

        /// <summary>
        /// Regex text for journal names: the whole trimmed region must be ASCII letters, periods
        /// and whitespace. Like every pattern here it is compiled anew on each call, so a value set
        /// through the property takes effect on the next Parse.
        /// </summary>
        private string _JournalNamePattern;

        public string JournalNamePattern
        {
            get { return _JournalNamePattern; }
            set { _JournalNamePattern = value; }
        }

        /// <summary>
        /// Whole-region author test: letters, hyphens, periods, apostrophes, whitespace and commas
        /// only. IsAuthorsField turns ';', ':' and '&amp;' into commas before matching, so a list
        /// such as "Smith J; Doe A" passes.
        /// </summary>
        private string _AuthorListPattern;

        public string AuthorListPattern
        {
            get { return _AuthorListPattern; }
            set { _AuthorListPattern = value; }
        }

        /// <summary>
        /// Whole-word four-digit years from 1900 to 2099; since a match is always four digits,
        /// TryParseYear can call int.Parse on it without overflow.
        /// </summary>
        private string _PubYearPattern;

        public string PubYearPattern
        {
            get { return _PubYearPattern; }
            set { _PubYearPattern = value; }
        }

        /// <summary>
        /// Three shapes, tried left to right: "12:45-67", "12(3):45-67" (also "12(3-4) 45-67"), and
        /// "12: pp. 45-67". Parse reads the named groups v, i, p1 and p2, so they must keep these
        /// names; the first and third shapes have no i group, which leaves Issue as an empty
        /// string.
        /// </summary>
        private string _VolumeIssuePagePattern;

        public string VolumeIssuePagePattern
        {
            get { return _VolumeIssuePagePattern; }
            set { _VolumeIssuePagePattern = value; }
        }

        /// <summary>
        /// Page keywords, matched case-insensitively: "pp. 45-67", "p. 12, 15" or "page 3", and a
        /// number or range followed by "p." such as "250 p.". TryParsePageRanges uses only the
        /// match text, not these groups.
        /// </summary>
        private string _PageKeyPattern;

        public string PageKeyPattern
        {
            get { return _PageKeyPattern; }
            set { _PageKeyPattern = value; }
        }

        /// <summary>
        /// A two-number range joined by hyphens or tildes; TryParsePageRanges reads capture groups
        /// 1 and 2 by number, so a group added before them would shift the values it reads.
        /// </summary>
        private string _PageRangePattern;

        public string PageRangePattern
        {
            get { return _PageRangePattern; }
            set { _PageRangePattern = value; }
        }

        /// <summary>
        /// Volume and issue pairs without pages: "12(4)", "12 4", "12.4" and "12:4", with an
        /// optional prefix from the character class [A|S] before the issue. Parse reads groups v
        /// and i by name.
        /// </summary>
        private string _VolumeIssuePattern;

        public string VolumeIssuePattern
        {
            get { return _VolumeIssuePattern; }
            set { _VolumeIssuePattern = value; }
        }

        /// <summary>
        /// Keyword volumes such as "vol. 12", "v 12" or "Volume 12"; group v must stay digits only
        /// because TryParseVolume feeds it to int.Parse.
        /// </summary>
        private string _VolumePattern;

        public string VolumePattern
        {
            get { return _VolumePattern; }
            set { _VolumePattern = value; }
        }

        /// <summary>
        /// Keyword issues such as "issue 4", "No. 4" or "number 4"; as with the volume pattern,
        /// group i is parsed with int.Parse.
        /// </summary>
        private string _IssuePattern;

        public string IssuePattern
        {
            get { return _IssuePattern; }
            set { _IssuePattern = value; }
        }

        /// <summary>
        /// A month name or abbreviation, an optional day or day range, then a 1900 to 2099 year, as
        /// in "Mar 15, 2004" or "June 2001". TryParseDates keeps the whole match, so groups m, d
        /// and y are not read.
        /// </summary>
        private string _DatePattern;

        public string DatePattern
        {
            get { return _DatePattern; }
            set { _DatePattern = value; }
        }
        /// <summary>
        /// Links starting with http, https, ftp, ftps, gopher, telnet or nntp, or mailto: and news:
        /// addresses, followed by URL characters and percent escapes.
        /// </summary>
        private string _UrlPattern;

        public string UrlPattern
        {
            get { return _UrlPattern; }
            set { _UrlPattern = value; }
        }

        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public RuleBasedCitationExtractor()
        {
            PopulateCitationFieldEncodings();
            PopulateStopWords();

            // Only the page-key, volume, issue, date and URL patterns are compiled with
            // RegexOptions.IgnoreCase at their call sites; the year, volume-issue-page,
            // page-range, volume-issue, journal and author patterns match exactly as written.
            _JournalNamePattern = @"^[a-zA-Z\.\s]+$";
            _AuthorListPattern = @"^[a-zA-Z\-\.'\s,]+$";
            _PubYearPattern = @"\b(19|20)\d\d\b";
            _VolumeIssuePagePattern = @"(?<v>\d+)\s*:\s*(?<p1>\d+)\s*\-\s*(?<p2>\d+)|(?<v>\d+)\s*\(\s*(?<i>\d+[\-\s]*\d*)\s*\)\s*:?\s*(?<p1>\d+)\s*\-\s*(?<p2>\d+)|(?<v>\d+)\s*:\s*(?:p|pp|page)\.?\s*(?<p1>\d+)\s*[\-~]\s*(?<p2>\d+)";
            _PageKeyPattern = @"\b(page|pp|p)[\s\.]+(?<p1>\d+)([\-\s,&]+(?<p2>\d+))*|\b(?<p1>\d+)\s*[\-~]?\s*(?<p2>\d+)?\b\s*p\.";
            _PageRangePattern = @"(\d+)\s*[\-~]+\s*(\d+)";
            _VolumeIssuePattern = @"(?<v>\d+)\s*\(\s*(?<i>[A|S]?\d+[\-\s]*\d*)\s*\)|(?<v>\d+)\s+(?<i>[A|S]?\d+)|(?<v>\d+)\.(?<i>[A|S]?\d+)|(?<v>\d+)\s*:\s*(?<i>[A|S]?\d+)";
            _VolumePattern = @"\bvol\.\s+(?<v>\d+)|\bvol\s+(?<v>\d+)|\bv\.\s+(?<v>\d+)|\bv\s+(?<v>\d+)|\bvolume\s+(?<v>\d+)";
            _IssuePattern = @"\bissue\s+(?<i>\d+)|\bno\.\s+(?<i>\d+)|\bno\s+(?<i>\d+)|\bnumber\s+(?<i>\d+)";
            _DatePattern = @"(?<m>Jan|January|Feb|February|Mar|March|Apr|April|May|Jun|June|Jul|July|Aug|August|Sep|Sept|September|Oct|October|Nov|November|Dec|December)[\s\.\-,]+(?<d>\d+\s*[\-~]*\s*\d*)?[,\-\s]*(?<y>(19|20)\d\d)";
            _UrlPattern = "((((https?|ftps?|gopher|telnet|nntp)://)|(mailto:|news:))(%[0-9A-Fa-f]{2}|[-()_.!~*';/?:@&=+$,A-Za-z0-9])+)([).!';/?:,][[:blank:]])?";
        }

        /// <summary>
        /// Define encodings for citation fields
        /// </summary>
        private void PopulateCitationFieldEncodings()
        {
            // Assigning through the property replaces any earlier map; the letters must stay
            // distinct, since Dictionary.Add throws on a repeated key.
            this.Encodings = new Dictionary<char, string>();
            this.Encodings.Add('A', "Author");
            this.Encodings.Add('T', "Title");
            this.Encodings.Add('L', "Journal");
            this.Encodings.Add('F', "Volume value");
            this.Encodings.Add('W', "Issue value");
            this.Encodings.Add('H', "Page value");
            this.Encodings.Add('X', "noise");
            this.Encodings.Add('M', "Month");
            this.Encodings.Add('Y', "Year");
            this.Encodings.Add('S', "Issue key");
            this.Encodings.Add('P', "Page key");
            this.Encodings.Add('V', "volume key");
            this.Encodings.Add('N', "Numeral");
            this.Encodings.Add('B', "blank");
        }

        private void PopulateStopWords()
        {
            // Same rule for these keys. ',' sits under both Q and R, so it appears twice in the
            // flattened lists, which leaves the result of a string Split unchanged.
            this.StopWordsEncodings = new Dictionary<char, List<char>>();
            this.StopWordsEncodings.Add('Q', new List<char>() { '@', '#', '$', '%', '^', '&', '*', '+', '=', '\\', '|', '~', '_', ',', '/', '!', '?', ':' });
            this.StopWordsEncodings.Add('I', new List<char>() { '(', '[', '{' });
            this.StopWordsEncodings.Add('K', new List<char>() { ')', ']', '}' });
            this.StopWordsEncodings.Add('D', new List<char>() { '.' });
            this.StopWordsEncodings.Add('G', new List<char>() { '"' });
            this.StopWordsEncodings.Add('R', new List<char>() { ',' });
            this.StopWordsEncodings.Add('C', new List<char>() { '-' });
            this.StopWordsEncodings.Add('E', new List<char>() { '\'', '`' });
            this.StopWordsEncodings.Add('Z', new List<char>() { ';' });
        }

        #region Public Methods

        /// <summary>
        /// If the given citation string contains multiple citations.
        /// </summary>
        /// <param name="citationText">citation text to check</param>
        /// <returns>true if the text holds more than one citation</returns>
        public bool ContainsMultipleCitations(string citationText)
        {
            // One citation holds one volume-issue-page group and one publication year.
            Dictionary<Range<int>, string> vips;
            Dictionary<Range<int>, int> years;
            // Both searches run over the whole text rather than over Unknown regions. For "Nature
            // 2001;12:3-9. Cell 2003;14:1-5" there are two volume-issue-page groups and two years,
            // so the answer is true.
            TryParseVolumeIssuePage(citationText, out vips);
            TryParseYear(citationText, out years);
            return vips.Count > 1 || years.Count > 1;
        }

        /// <summary>
        /// Runs the passes in a fixed order and returns one Citation. Each pass reads
        /// regions[CitationField.Unknown], cuts what it claims out of it and stores its own ranges
        /// under its field key; later passes read those keys, as the journal pass does when it
        /// bounds its search by the VolumeIssue or Pages ranges. Later matches of one kind
        /// overwrite earlier ones unless a pass checks the property first. The text must not be
        /// null, since its Length is read at once.
        /// </summary>
        public Citation Parse(string citationText)
        {
            Citation citation = new Citation();           

            Dictionary<Range<int>, int> years;
            Dictionary<Range<int>, Range<int>> pageNums;
            Dictionary<Range<int>, string> volumeIssues;
            Dictionary<Range<int>, int> numbers;
            Dictionary<Range<int>, string> dates;
            Dictionary<Range<int>, string> urls;
            Dictionary<Range<int>, string> vips;
            Dictionary<Range<int>, int> volumes;
            Dictionary<Range<int>, int> issues;
            Dictionary<CitationField, List<Range<int>>> regions = new Dictionary<CitationField, List<Range<int>>>();

            // The sum of entire citation text need to parse.
            Range<int> unknownRange = new Range<int>(0, citationText.Length);
            // regions[CitationField.Unknown] is the working list: it is added here and only
            // replaced after that, so every ContainsKey(Unknown) check below succeeds.
            List<Range<int>> unknownRegionList = new List<Range<int>>();
            unknownRegionList.Add(unknownRange);

            regions.Add(CitationField.Unknown, unknownRegionList);
            List<Range<int>> ranges;
            #region  PubDate
            if (regions.ContainsKey(CitationField.Unknown))
            {
                ranges = regions[CitationField.Unknown];
                List<Range<int>> dateRegions = new List<Range<int>>();
                List<Range<int>> leftRegions = new List<Range<int>>();
                foreach (Range<int> outRange in ranges)
                {
                    string subText = citationText.Substring(outRange.FromValue, outRange.ToValue - outRange.FromValue);

                    if (TryParseDates(subText, out dates))
                    {
                        foreach (Range<int> inRange in dates.Keys)
                        {
                            // Matches are found in a substring of one region, so their offsets are
                            // relative to it; adding outRange.FromValue gives full-text positions.
                            // A region starting at 30 with a date at 2 to 14 of its substring
                            // becomes 32 to 44.
                            Range<int> matchRange = new Range<int>(inRange.FromValue + outRange.FromValue, inRange.ToValue + outRange.FromValue);
                            dateRegions.Add(matchRange);

                            string date = dates[inRange];
                            // PubDate is set only while empty, so a later date does not replace
                            // the first one found.
                            if (string.IsNullOrEmpty(citation.PubDate))
                                citation.PubDate = date;
                        }
                    }
                    // dateRegions holds matches from every region handled so far; Remove cuts only
                    // the pieces they overlap, so the list can be passed whole for each region.
                    List<Range<int>> left = Remove(outRange, dateRegions);
                    leftRegions.AddRange(left);
                }
                // Date ranges are stored under the PubYear key; there is no separate date key, and
                // the year pass below reads this entry to decide whether bare years are recorded.
                regions.Add(CitationField.PubYear, dateRegions);
                regions[CitationField.Unknown] = leftRegions;
            }

            #endregion

            #region  Pub Year
            if (regions.ContainsKey(CitationField.Unknown))
            {
                ranges = regions[CitationField.Unknown];
                List<Range<int>> yearRegions = new List<Range<int>>();
                List<Range<int>> leftRegions = new List<Range<int>>();
                foreach (Range<int> outRange in ranges)
                {
                    string subText = citationText.Substring(outRange.FromValue, outRange.ToValue - outRange.FromValue);

                    // Dates were cut out already, so the year inside "Mar 2004" is not found a
                    // second time here.
                    if (TryParseYear(subText, out years))
                    {
                        foreach (Range<int> inRange in years.Keys)
                        {
                            Range<int> matchRange = new Range<int>(inRange.FromValue + outRange.FromValue, inRange.ToValue + outRange.FromValue);
                            yearRegions.Add(matchRange);

                            // A bare year sets PubDate only when the date pass found no date;
                            // then the last 19xx or 20xx number in the unknown text wins.
                            if (regions[CitationField.PubYear].Count == 0)
                                citation.PubDate = (years[inRange]).ToString();
                        }
                    }
                    List<Range<int>> left = Remove(outRange, yearRegions);
                    leftRegions.AddRange(left);
                }
                // The date pass always adds PubYear, so the else branch runs: year ranges replace
                // the entry only when no date was found. Otherwise they are still cut from Unknown
                // but not recorded.
                if (!regions.ContainsKey(CitationField.PubYear))
                    regions.Add(CitationField.PubYear, yearRegions);
                else
                {
                    if (regions[CitationField.PubYear].Count == 0)
                        regions[CitationField.PubYear] = yearRegions;
                }
                
                regions[CitationField.Unknown] = leftRegions;
            }
            #endregion

            #region  Volume, Issue, Page
            if (regions.ContainsKey(CitationField.Unknown))
            {
                ranges = regions[CitationField.Unknown];           
                List<Range<int>> volumeIssuePageRegions = new List<Range<int>>();
                List<Range<int>> leftRegions = new List<Range<int>>();
                foreach (Range<int> outRange in ranges)
                {
                    string subText = citationText.Substring(outRange.FromValue, outRange.ToValue - outRange.FromValue);

                    if (TryParseVolumeIssuePage(subText, out vips))
                    {
                        foreach (Range<int> inRange in vips.Keys)
                        {
                            Range<int> matchRange = new Range<int>(inRange.FromValue + outRange.FromValue, inRange.ToValue + outRange.FromValue);
                            volumeIssuePageRegions.Add(matchRange);

                            // The stored value is the match text, so the pattern is run on it
                            // again to read the named groups. Each match overwrites the previous
                            // one, so the last group wins; "12(3):45-67" gives Volume "12", Issue
                            // "3" and Pages "45-67".
                            Regex vipRegEx = new Regex(this._VolumeIssuePagePattern);
                            Match vipMatch = vipRegEx.Match(vips[inRange]);
                            if (vipMatch.Success)
                            {
                                citation.Volume = vipMatch.Groups["v"].Value;
                                citation.Issue = vipMatch.Groups["i"].Value;
                                citation.Pages = string.Format("{0}-{1}",vipMatch.Groups["p1"].Value,vipMatch.Groups["p2"].Value);
                            }
                        }
                    }
                    List<Range<int>> left = Remove(outRange, volumeIssuePageRegions);
                    leftRegions.AddRange(left);
                }               
                // These ranges are stored, but the journal pass below bounds its search only by
                // the VolumeIssue or Pages keys.
                regions.Add(CitationField.VolumeIssuePage, volumeIssuePageRegions);
                regions[CitationField.Unknown] = leftRegions;
            }

            #endregion

            #region Page Range
            // Skipped when the volume-issue-page pass already filled Pages; then no Pages key is
            // added, which the journal pass checks for with ContainsKey.
            if (string.IsNullOrEmpty(citation.Pages))
            {
                if (regions.ContainsKey(CitationField.Unknown))
                {
                    ranges = regions[CitationField.Unknown];
                    List<Range<int>> pageRegions = new List<Range<int>>();
                    List<Range<int>> leftRegions = new List<Range<int>>();
                    foreach (Range<int> outRange in ranges)
                    {
                        string subText = citationText.Substring(outRange.FromValue, outRange.ToValue - outRange.FromValue);

                        if (TryParsePageRanges(subText, out pageNums))
                        {
                            foreach (Range<int> inRange in pageNums.Keys)
                            {
                                Range<int> matchRange = new Range<int>(inRange.FromValue + outRange.FromValue, inRange.ToValue + outRange.FromValue);
                                pageRegions.Add(matchRange);

                                // The value is the page Range's own ToString, and a later match
                                // overwrites an earlier one.
                                citation.Pages = pageNums[inRange].ToString();
                            }
                        }
                        List<Range<int>> left = Remove(outRange, pageRegions);
                        leftRegions.AddRange(left);
                    }
                    regions.Add(CitationField.Pages, pageRegions);
                    regions[CitationField.Unknown] = leftRegions;
                }
            }

            #endregion

            #region Parse Volume:Issue

            // Runs only when no volume came from the volume-issue-page pass, so the VolumeIssue
            // key used by both journal passes exists only then.
            if (string.IsNullOrEmpty(citation.Volume))
            {
                if (regions.ContainsKey(CitationField.Unknown))
                {
                    ranges = regions[CitationField.Unknown];
                    List<Range<int>> volumeIssueRegions = new List<Range<int>>();
                    List<Range<int>> leftRegions = new List<Range<int>>();
                    foreach (Range<int> outRange in ranges)
                    {
                        string subText = citationText.Substring(outRange.FromValue, outRange.ToValue - outRange.FromValue);

                        if (TryParseVolumeIssues(subText, out volumeIssues))
                        {
                            foreach (Range<int> inRange in volumeIssues.Keys)
                            {
                                Range<int> matchRange = new Range<int>(inRange.FromValue + outRange.FromValue, inRange.ToValue + outRange.FromValue);
                                volumeIssueRegions.Add(matchRange);

                                // For "12(4)" the groups give Volume "12" and Issue "4"; if the
                                // stored text fails this second match, the whole text goes into
                                // Volume.
                                string vivals = volumeIssues[inRange];
                                Regex vvalRegEx = new Regex(this._VolumeIssuePattern);
                                Match vvalMatch = vvalRegEx.Match(vivals);
                                if (vvalMatch.Success)
                                {
                                    citation.Volume = vvalMatch.Groups["v"].Value;
                                    citation.Issue = vvalMatch.Groups["i"].Value;
                                }
                                else
                                {
                                    citation.Volume = vivals;
                                }
                            }
                        }
                        List<Range<int>> left = Remove(outRange, volumeIssueRegions);
                        leftRegions.AddRange(left);
                    }
                    regions.Add(CitationField.VolumeIssue, volumeIssueRegions);
                    regions[CitationField.Unknown] = leftRegions;
                }
            }
            #endregion

            #region Parse Volume

            // Keyword volumes such as "vol. 12" are tried only if neither earlier volume pass set
            // Volume; the last keyword match wins.
            if (string.IsNullOrEmpty(citation.Volume))
            {
                if (regions.ContainsKey(CitationField.Unknown))
                {
                    ranges = regions[CitationField.Unknown];
                    List<Range<int>> volumeRegions = new List<Range<int>>();
                    List<Range<int>> leftRegions = new List<Range<int>>();
                    foreach (Range<int> outRange in ranges)
                    {
                        string subText = citationText.Substring(outRange.FromValue, outRange.ToValue - outRange.FromValue);

                        if (TryParseVolume(subText, out volumes))
                        {
                            foreach (Range<int> inRange in volumes.Keys)
                            {
                                Range<int> matchRange = new Range<int>(inRange.FromValue + outRange.FromValue, inRange.ToValue + outRange.FromValue);
                                volumeRegions.Add(matchRange);

                                int volume = volumes[inRange];
                                citation.Volume = volume.ToString();
                            }
                        }
                        List<Range<int>> left = Remove(outRange, volumeRegions);
                        leftRegions.AddRange(left);
                    }
                    regions.Add(CitationField.Volume, volumeRegions);
                    regions[CitationField.Unknown] = leftRegions;
                }
            }
            #endregion

            #region Parse Issue            

            // Also runs when the volume-issue-page pass matched a shape without an issue, since
            // that leaves Issue as an empty string.
            if (string.IsNullOrEmpty(citation.Issue))
            {
                if (regions.ContainsKey(CitationField.Unknown))
                {
                    ranges = regions[CitationField.Unknown];
                    List<Range<int>> issueRegions = new List<Range<int>>();                  
                    List<Range<int>> leftRegions = new List<Range<int>>();
                    foreach (Range<int> outRange in ranges)
                    {
                        string subText = citationText.Substring(outRange.FromValue, outRange.ToValue - outRange.FromValue);
                        if (TryParseIssue(subText, out issues))
                        {
                            foreach (Range<int> inRange in issues.Keys)
                            {
                                Range<int> matchRange = new Range<int>(inRange.FromValue + outRange.FromValue, inRange.ToValue + outRange.FromValue);
                                issueRegions.Add(matchRange);
                                int issue = issues[inRange];
                                citation.Issue = issue.ToString();
                            }
                        }
                        List<Range<int>> left = Remove(outRange, issueRegions);
                        leftRegions.AddRange(left);
                    }
                    regions.Add(CitationField.Issue, issueRegions);              
                    regions[CitationField.Unknown] = leftRegions;
                }
            }
            #endregion

            #region Parse Urls


            if (regions.ContainsKey(CitationField.Unknown))
            {
                ranges = regions[CitationField.Unknown];
                List<Range<int>> urlRegions = new List<Range<int>>();
                List<Range<int>> leftRegions = new List<Range<int>>();
                foreach (Range<int> outRange in ranges)
                {
                    string subText = citationText.Substring(outRange.FromValue, outRange.ToValue - outRange.FromValue);

                    if (TryParseUrls(subText, out urls))
                    {
                        foreach (Range<int> inRange in urls.Keys)
                        {
                            Range<int> matchRange = new Range<int>(inRange.FromValue + outRange.FromValue, inRange.ToValue + outRange.FromValue);
                            urlRegions.Add(matchRange);

                            string url = urls[inRange];
                            // The URL goes into BookTitleOrMeetingName only while PubDate is
                            // empty; its range is cut from Unknown either way, so the URL text is
                            // out of the later author, journal and title tests.
                            if (string.IsNullOrEmpty(citation.PubDate))
                                citation.BookTitleOrMeetingName = url;
                        }
                    }
                    List<Range<int>> left = Remove(outRange, urlRegions);
                    leftRegions.AddRange(left);
                }
                regions.Add(CitationField.Url, urlRegions);
                regions[CitationField.Unknown] = leftRegions;
            }


            #endregion

            #region Break Unknown Regions
            List<Range<int>> splittedRegions;
            // NeedToSplit counts whole regions that already pass the author or journal test; if
            // fewer pass than fields are missing, every region is broken at commas, colons and
            // double quotes.
            if (NeedToSplit(citationText, regions[CitationField.Unknown], citation.Authors, citation.Journal))
            {
                splittedRegions = new List<Range<int>>();
                foreach (Range<int> outRange in regions[CitationField.Unknown])
                {
                    string subText = citationText.Substring(outRange.FromValue, outRange.ToValue - outRange.FromValue);

                    // For "Smith J, Doe A: Title" the pieces are [0,7), [8,14) and [15,21),
                    // shifted below by the region start. A region made only of separators yields
                    // no pieces and drops out of Unknown.
                    List<Range<int>> splitRanges = Split(subText, new char[] { ',', ':', '"' });      
                    
                    foreach (Range<int> inRange in splitRanges)
                    {
                        Range<int> matchRange = new Range<int>(inRange.FromValue + outRange.FromValue, inRange.ToValue + outRange.FromValue);
                        // Contains relies on Range<int> equality to keep a piece from being listed
                        // twice.
                        if (!splittedRegions.Contains(matchRange))
                            splittedRegions.Add(matchRange);
                    }
                }
                regions[CitationField.Unknown] = splittedRegions;
            }

            #endregion          
            

            #region Parse Authors


            if (regions.ContainsKey(CitationField.Unknown))
            {
                ranges = regions[CitationField.Unknown];
                // Sorted with Range<int>'s own ordering. The first region that passes
                // IsAuthorsField becomes Authors, and every region after it stays Unknown
                // untested, so this pass stores at most one author range.
                ranges.Sort();

                List<Range<int>> authorRegions = new List<Range<int>>();
                List<Range<int>> leftRegions = new List<Range<int>>();
                foreach (Range<int> outRange in ranges)
                {
                    if (string.IsNullOrEmpty(citation.Authors))
                    {
                        string subText = citationText.Substring(outRange.FromValue, outRange.ToValue - outRange.FromValue);
                        string numberStr=string.Empty;
                        if (IsAuthorsField(ref subText,out numberStr))
                        {
                            if (!string.IsNullOrEmpty(numberStr) && string.IsNullOrEmpty(citation.PubDate) && numberStr.Length == 4)
                            {
                                citation.PubDate = numberStr;
                            }
                            Range<int> matchRange = new Range<int>(outRange.FromValue , outRange.ToValue);
                            authorRegions.Add(matchRange);

                            // Authors gets the cleaned text from IsAuthorsField, with ';', ':' and
                            // '&' turned into commas and the ends trimmed, not the raw substring.
                            citation.Authors = subText;
                        }
                        else
                            leftRegions.Add(outRange);
                    }
                    else
                    {
                        leftRegions.Add(outRange);
                    }
                }
                regions.Add(CitationField.AuthorList, authorRegions);
                regions[CitationField.Unknown] = leftRegions;
            }
            #endregion

            #region Break Unknown Regions Again
            // Split unknown regions left into phrases
            if (NeedToSplit(citationText, regions[CitationField.Unknown], citation.Authors, citation.Journal))
            {
                if (regions.ContainsKey(CitationField.Unknown) && regions[CitationField.Unknown].Count >= 1)
                {
                    splittedRegions = new List<Range<int>>();
                    foreach (Range<int> outRange in regions[CitationField.Unknown])
                    {
                        string subText = citationText.Substring(outRange.FromValue, outRange.ToValue - outRange.FromValue);

                        List<Range<int>> splitRanges = Split(subText);

                        int maxWords = 0;
                        foreach (Range<int> inRange in splitRanges)
                        {
                            string inStr = subText.Substring(inRange.FromValue, inRange.ToValue - inRange.FromValue);
                            int wordCount = GetWordCount(inStr);
                            if (wordCount > maxWords)
                                maxWords = wordCount;
                        }
                        // A region is replaced by its phrases only when the longest phrase has
                        // more than two words; phrases of one and two words leave the region
                        // whole. If the phrase splitter returns nothing, maxWords stays 0 and the
                        // region is kept.
                        if (maxWords > 2)
                        {
                            foreach (Range<int> inRange in splitRanges)
                            {
                                Range<int> matchRange = new Range<int>(inRange.FromValue + outRange.FromValue, inRange.ToValue + outRange.FromValue);
                                if (!splittedRegions.Contains(matchRange))
                                    splittedRegions.Add(matchRange);
                            }
                        }
                        else
                            splittedRegions.Add(outRange);
                    }
                    regions[CitationField.Unknown] = splittedRegions;
                }
            }
            #endregion

            #region Parse Authors Again
            // Runs only if the first author pass found nothing, and its list replaces AuthorList;
            // since each pass adds at most one range, AuthorList holds no more than one range from
            // these passes.
            if (string.IsNullOrEmpty(citation.Authors))
            {
                if (regions.ContainsKey(CitationField.Unknown))
                {
                    ranges = regions[CitationField.Unknown];
                    ranges.Sort();

                    List<Range<int>> authorRegions = new List<Range<int>>();
                    List<Range<int>> leftRegions = new List<Range<int>>();
                    foreach (Range<int> outRange in ranges)
                    {
                        if (string.IsNullOrEmpty(citation.Authors))
                        {
                            string subText = citationText.Substring(outRange.FromValue, outRange.ToValue - outRange.FromValue);
                           
                            string numberStr = string.Empty;
                            if (IsAuthorsField(ref subText, out numberStr))
                            {
                                if (!string.IsNullOrEmpty(numberStr) && string.IsNullOrEmpty(citation.PubDate) && numberStr.Length == 4)
                                {
                                    citation.PubDate = numberStr;
                                }
                                Range<int> matchRange = new Range<int>(outRange.FromValue, outRange.ToValue);
                                authorRegions.Add(matchRange);
                                citation.Authors = subText;
                            }
                            else
                                leftRegions.Add(outRange);
                        }
                        else
                        {
                            leftRegions.Add(outRange);
                        }
                    }
                    if (regions.ContainsKey(CitationField.AuthorList))
                        regions[CitationField.AuthorList] = authorRegions;
                    else
                        regions.Add(CitationField.AuthorList, authorRegions);

                    regions[CitationField.Unknown] = leftRegions;
                }
            }
            #endregion


         

            #region Parse Journals
            //It either got numerals groups, or pages


            if (regions.ContainsKey(CitationField.Unknown))
            {
                // endPosition marks where the journal should end: the smallest end of the
                // VolumeIssue ranges, else of the Pages ranges, else the text length. These keys
                // exist only if their passes ran.
                int endPosition = citationText.Length;
                if (regions.ContainsKey(CitationField.VolumeIssue) && regions[CitationField.VolumeIssue].Count>0)
                {
                    foreach (Range<int> item in regions[CitationField.VolumeIssue])
                    {
                        if (item.ToValue >0 && item.ToValue < endPosition)
                            endPosition = item.ToValue;
                    }
                }
                else if (regions.ContainsKey(CitationField.Pages) && regions[CitationField.Pages].Count > 0)
                {
                    foreach (Range<int> item in regions[CitationField.Pages])
                    {
                        if (item.ToValue > 0 && item.ToValue <= endPosition)
                            endPosition = item.ToValue;
                    }
                }
                Range<int> maxJournalRange=null;
                int minToEndRange = citationText.Length;
                ranges =  regions[CitationField.Unknown];
                ranges.Sort();

                List<Range<int>> journalRegions = new List<Range<int>>();
                List<Range<int>> leftRegions = new List<Range<int>>();
                foreach (Range<int> outRange in ranges)
                {                    
                    string subText = citationText.Substring(outRange.FromValue, outRange.ToValue - outRange.FromValue);
                    string numberStr = string.Empty;
                    // Candidates must pass IsJournalNameField and keep four or more characters
                    // after cleaning. Over the sorted regions, the candidate ending nearest before
                    // endPosition wins: with endPosition 60, a region ending at 20 is taken first
                    // (distance 40), then one ending at 45 replaces it (distance 15).
                    if (IsJournalNameField(ref subText, out numberStr) && subText.Length >= 4)
                    {
                        if (string.IsNullOrEmpty(citation.Journal) && outRange.ToValue <= endPosition)
                        {
                            citation.Journal = subText;
                            maxJournalRange = outRange;
                            minToEndRange = endPosition - outRange.ToValue;
                        }
                        else if (outRange.ToValue < endPosition && (endPosition - outRange.ToValue) < minToEndRange)
                        {
                            citation.Journal = subText;
                            maxJournalRange = outRange;
                            minToEndRange = endPosition - outRange.ToValue;
                        }
                    }
                }
                // The regions not picked stay in Unknown whether a journal was picked or not.
                if (maxJournalRange != null && maxJournalRange.ToValue > maxJournalRange.FromValue)
                    journalRegions.Add(maxJournalRange);
                foreach (Range<int> outRange in ranges)
                {
                    if (outRange != maxJournalRange && !leftRegions.Contains(outRange))
                        leftRegions.Add(outRange);
                }

                if (regions.ContainsKey(CitationField.JournalMeetingBookSiteRefName))
                    regions[CitationField.JournalMeetingBookSiteRefName] = journalRegions;
                else
                    regions.Add(CitationField.JournalMeetingBookSiteRefName, journalRegions);

                regions[CitationField.Unknown] = leftRegions;
            }
            #endregion

            #region To resolve journal and finding authors again if have more than 2
            // When no Unknown region could be the journal, the author range itself may hold both
            // names and journal, as in "Smith J, Doe A, et al. Nature".
            if (string.IsNullOrEmpty(citation.Journal) && regions.ContainsKey(CitationField.AuthorList) && regions[CitationField.AuthorList].Count>0)
            {
                ranges = regions[CitationField.AuthorList];
                ranges.Sort();
                List<Range<int>> tempAuthorRegions = new List<Range<int>>();
                List<Range<int>> journalRegions = new List<Range<int>>();
                foreach (Range<int> outRange in ranges)
                {
                    string inStr = citationText.Substring(outRange.FromValue, outRange.ToValue - outRange.FromValue);
                    Regex etalRegex = new Regex(@"\s+et[\s\.]+al[\s;:,\.]*",RegexOptions.IgnoreCase);
                    Match match = etalRegex.Match(inStr);
                    if (match.Success)
                    {
                        // position is just past the "et al" run, and more than three characters
                        // must follow it. For the example, Authors becomes "Smith J, Doe A, et al.
                        // " cut from the raw text, Journal becomes "Nature", and the journal range
                        // starts at that offset.
                        int position = match.Index + match.Value.Length;
                        if (position < inStr.Length - 3)
                        {
                            string subText = inStr.Substring(position);
                            string numberStr = string.Empty;
                            if (IsJournalNameField(ref subText, out numberStr))
                            {
                                citation.Journal = subText;
                                citation.Authors = inStr.Substring(0, position);
                                Range<int> matchRange = new Range<int>(outRange.FromValue + position, outRange.ToValue);
                                journalRegions.Add(matchRange);
                                if (regions.ContainsKey(CitationField.JournalMeetingBookSiteRefName))
                                    regions[CitationField.JournalMeetingBookSiteRefName] = journalRegions;
                                else
                                    regions.Add(CitationField.JournalMeetingBookSiteRefName, journalRegions);

                                Range<int> oriRange = new Range<int>(outRange.FromValue, outRange.FromValue + position);
                                tempAuthorRegions.Add(oriRange);
                                break;
                            }
                        }
                    }
                }
                // With no "et al" split, each author range that passes the journal test becomes
                // Journal, the last one winning; Authors is then cleared if it equals Journal, or
                // has the journal text cut out if it contains it.
                if (string.IsNullOrEmpty(citation.Journal) && ranges.Count > 0)
                {
                    Range<int> journalRange = null;
                    for (int i = 0; i < ranges.Count; i++)
                    {
                        Range<int> outRange = ranges[i];
                        string subText = citationText.Substring(outRange.FromValue, outRange.ToValue - outRange.FromValue);
                        string numberStr = string.Empty;
                        if (IsJournalNameField(ref subText, out numberStr))
                        {
                            journalRange = outRange;
                            citation.Journal = subText;
                        }
                    }
                    if (journalRange != null)
                    {                       
                        journalRegions.Add(journalRange);
                        if (regions.ContainsKey(CitationField.JournalMeetingBookSiteRefName))
                            regions[CitationField.JournalMeetingBookSiteRefName] = journalRegions;
                        else
                            regions.Add(CitationField.JournalMeetingBookSiteRefName, journalRegions);

                        foreach (Range<int> item in ranges)
                        {
                            if (item != journalRange)
                                tempAuthorRegions.Add(item);
                        }
                        // ranges is the AuthorList list itself, so the journal range stays listed
                        // under AuthorList too.
                        regions[CitationField.AuthorList] = ranges;
                        if (!string.IsNullOrEmpty(citation.Journal))
                        {
                            // An author range "Nature" cleans to "Nature" under both tests, so
                            // Authors becomes null.
                            if (citation.Authors == citation.Journal)
                                citation.Authors = null;
                            else if (citation.Authors.Contains(citation.Journal))
                                citation.Authors = citation.Authors.Replace(citation.Journal, "");
                        }
                    }
                }
            }

            #endregion

            #region Parse Title

            // Takes the longest Unknown region that passes IsTitle; on equal length the earlier
            // region in sort order is kept, because only a strictly longer text replaces it. All
            // other regions stay Unknown.
            if (regions.ContainsKey(CitationField.Unknown))
            {
                ranges = regions[CitationField.Unknown];
                ranges.Sort();

                List<Range<int>> titleRegions = new List<Range<int>>();
                List<Range<int>> leftRegions = new List<Range<int>>();

                Range<int> maxRange = null;
                foreach (Range<int> outRange in ranges)
                {
                    string subText = citationText.Substring(outRange.FromValue, outRange.ToValue - outRange.FromValue);

                    if (IsTitle(subText))
                    {
                        if (string.IsNullOrEmpty(citation.Title))
                        {
                            citation.Title = subText;
                            maxRange = outRange;
                        }
                        else if (citation.Title.Length < subText.Length)
                        {
                            citation.Title = subText;
                            maxRange = outRange;
                        }
                    }                    
                }
                foreach (Range<int> outRange in ranges)
                {
                    if (outRange != maxRange && !leftRegions.Contains(outRange))
                        leftRegions.Add(outRange);
                }
                titleRegions.Add(maxRange);
                regions.Add(CitationField.Title, titleRegions);
                regions[CitationField.Unknown] = leftRegions;
            }
            #endregion


            #region To resolve journal again
            // Grows each journal range by the Unknown regions touching it, so Unknown text next to
            // the journal becomes part of the journal candidates.
            if (regions.ContainsKey(CitationField.JournalMeetingBookSiteRefName) && regions[CitationField.JournalMeetingBookSiteRefName].Count > 0 && regions.ContainsKey(CitationField.Unknown) && regions[CitationField.Unknown].Count>0)
            {
                List<Range<int>> journalRegions = regions[CitationField.JournalMeetingBookSiteRefName];
                ranges = regions[CitationField.Unknown];

                // ExpandRanges sorts regions[Unknown] in place and removes from it the regions it
                // merges into an earlier one, so the Unknown list changes here although it is not
                // reassigned.
                List<Range<int>> expandRegions = ExpandRanges(journalRegions, ranges);

                // Unlike the first journal pass, endPosition here is the smallest start of the
                // VolumeIssue ranges.
                int endPosition = citationText.Length;
                if (regions.ContainsKey(CitationField.VolumeIssue) && regions[CitationField.VolumeIssue].Count > 0)
                {
                    foreach (Range<int> item in regions[CitationField.VolumeIssue])
                    {
                        if (item.FromValue > 0 && item.FromValue < endPosition)
                            endPosition = item.FromValue;
                    }
                }

                // A grown range replaces the journal only if it ends by endPosition and is longer
                // than the current text; the text taken is the raw substring, not cleaned by
                // IsJournalNameField.
                foreach (Range<int> outRange in expandRegions)
                {
                    string subText = citationText.Substring(outRange.FromValue, outRange.ToValue - outRange.FromValue);
                    if (string.IsNullOrEmpty(citation.Journal))
                    {
                        citation.Journal = subText;
                    }
                    else if (outRange.ToValue > endPosition)
                    {
                        continue;
                    }
                    else if (subText.Length > citation.Journal.Length)
                    {
                        citation.Journal = subText;
                    }
                }
            }


            #endregion


            #region Parse Volume Issue Page On Left Region Again
            // Numbers left in Unknown fill empty numeric fields, but only those after the journal:
            // endPosition is the smallest end of the journal ranges, and with no journal range it
            // stays at the text length, so no number qualifies.
            if (regions.ContainsKey(CitationField.Unknown))
            {
                int endPosition = citationText.Length;
                if (regions.ContainsKey(CitationField.JournalMeetingBookSiteRefName) && regions[CitationField.JournalMeetingBookSiteRefName].Count > 0)
                {
                    foreach (Range<int> item in regions[CitationField.JournalMeetingBookSiteRefName])
                    {
                        if (item.ToValue > 0 && item.ToValue < endPosition)
                            endPosition = item.ToValue;
                    }
                }
                ranges = regions[CitationField.Unknown];

                List<Range<int>> numberRegions = new List<Range<int>>();
                foreach (Range<int> outRange in ranges)
                {
                    string subText = citationText.Substring(outRange.FromValue, outRange.ToValue - outRange.FromValue);

                    if (TryParseNumbers(subText, out numbers))
                    {
                        foreach (Range<int> inRange in numbers.Keys)
                        {
                            Range<int> matchRange = new Range<int>(inRange.FromValue + outRange.FromValue, inRange.ToValue + outRange.FromValue);
                            numberRegions.Add(matchRange);
                            // Each qualifying number, in the order the dictionary yields them,
                            // fills the first of Volume, Issue and Pages still empty; with the
                            // journal ending at 30, leftover "45" then "6" give Volume "45" and
                            // Issue "6" if both were empty.
                            int number = numbers[inRange];
                            // matchRange.FromValue, like endPosition, is an offset in the full text.
                            if (string.IsNullOrEmpty(citation.Volume) && matchRange.FromValue > endPosition)                            
                                citation.Volume = number.ToString();
                            else if (string.IsNullOrEmpty(citation.Issue) && matchRange.FromValue > endPosition)
                                citation.Issue = number.ToString();
                            else if (string.IsNullOrEmpty(citation.Pages) && matchRange.FromValue > endPosition)
                                citation.Pages = number.ToString();                           
                        }
                    }

                }
            }
            #endregion

            // Fields no pass filled keep the values a new Citation starts with.
            return citation;
        }   
        #endregion

        #region ParseCitation Fields
        /// <summary>
        /// Try to parse years from citation text
        /// </summary>
        /// <param name="citationText">text to search</param>
        /// <param name="years">found years keyed by their range</param>
        /// <returns>true if any year was found</returns>
        private bool TryParseYear(string citationText, out Dictionary<Range<int>, int> years)
        {
            // The dictionary is created before any return, so the out value is never null and
            // ContainsMultipleCitations can read its Count even when nothing matched.
            years = new Dictionary<Range<int>, int>();
            Regex regEx = new Regex(this._PubYearPattern);
            Match match = regEx.Match(citationText);
            if (!match.Success)
                return false;
            else
            {
                while (match.Success)
                {
                    int year = int.Parse(match.Value);
                    Range<int> range = new Range<int>();
                    range.FromValue = match.Index;
                    range.ToValue = match.Index + match.Value.Length;
                    // EncloseStopChars pushes each end past trailing stop characters, so cutting
                    // the range from Unknown also takes punctuation such as the period in "2004.
                    // ".
                    range.ToValue = EncloseStopChars(citationText, range.ToValue);
                    years.Add(range, year);
                    match = match.NextMatch();
                }
                return true;
            }
        }

        /// <summary>
        /// Try to parse Volume Issue Pages from citation text
        /// </summary>
        /// <param name="citationText">text to search</param>
        /// <param name="vips">found volume, issue and page groups keyed by their range</param>
        /// <returns>true if any group was found</returns>
        private bool TryParseVolumeIssuePage(string citationText, out Dictionary<Range<int>, string> vips)
        {
            // Collects every match in order; the value kept is the raw match text, which Parse
            // matches again to read the groups.
            vips = new Dictionary<Range<int>, string>();
            Regex regEx = new Regex(this._VolumeIssuePagePattern);
            Match match = regEx.Match(citationText);        
            while (match.Success)
            {
                string vip = match.Value;
                Range<int> range = new Range<int>();
                range.FromValue = match.Index;
                range.ToValue = match.Index + match.Value.Length;
                range.ToValue = EncloseStopChars(citationText, range.ToValue);
                vips.Add(range, vip);
                match = match.NextMatch();
            }
            if (vips.Count > 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Try to parse page range from citation text
        /// </summary>
        /// <param name="citationText">text to search</param>
        /// <param name="pageNums">found page ranges keyed by their range in the text</param>
        /// <returns>true if any page range was found</returns>
        private bool TryParsePageRanges(string citationText, out Dictionary<Range<int>, Range<int>> pageNums)
        {
            // If the text has any page keyword, only keyword matches are used and bare ranges
            // elsewhere are ignored; otherwise every bare "N-M" range is taken.
            pageNums = new Dictionary<Range<int>, Range<int>>();
            Regex regEx = new Regex(this._PageRangePattern);
            Regex singleNumRegEx = new Regex(@"\d+");
            Regex pageKeyRegEx = new Regex(this._PageKeyPattern, RegexOptions.IgnoreCase);
            Match pageKeyMatch = pageKeyRegEx.Match(citationText);
            if (pageKeyMatch.Success)
            {
                while (pageKeyMatch.Success)
                {
                    string match = pageKeyMatch.Value;
                    Match m = regEx.Match(match);
                    if (m.Success)
                    {
                        Range<int> pageRange = new Range<int>();
                        // A keyword match holding a range, such as "pp. 45-67", yields the page
                        // Range (45, 67).
                        pageRange.FromValue = int.Parse(m.Groups[1].Value);
                        pageRange.ToValue = int.Parse(m.Groups[2].Value);
                        Range<int> matchRange = new Range<int>();
                        matchRange.FromValue = pageKeyMatch.Index;
                        matchRange.ToValue = pageKeyMatch.Index + pageKeyMatch.Value.Length;
                        matchRange.ToValue = EncloseStopChars(citationText, matchRange.ToValue);
                        pageNums.Add(matchRange, pageRange);
                    }
                    else if (singleNumRegEx.IsMatch(match))
                    {
                        // Without a range, the first number stands for both ends: "p. 12, 15"
                        // yields (12, 12), since the page-range pattern needs a hyphen or tilde.
                        Match sm = singleNumRegEx.Match(match);
                        {
                            Range<int> pageRange = new Range<int>();
                            pageRange.FromValue = int.Parse(sm.Value);
                            pageRange.ToValue = int.Parse(sm.Value);
                            Range<int> matchRange = new Range<int>();
                            matchRange.FromValue = pageKeyMatch.Index;
                            matchRange.ToValue = pageKeyMatch.Index + pageKeyMatch.Value.Length;
                            matchRange.ToValue = EncloseStopChars(citationText, matchRange.ToValue);
                            pageNums.Add(matchRange, pageRange);
                        }
                    }
                    pageKeyMatch = pageKeyMatch.NextMatch();
                }

            }
            else
            {
                // Bare ranges keep their exact end, without EncloseStopChars, so trailing
                // punctuation stays in Unknown.
                Match match = regEx.Match(citationText);
                while (match.Success)
                {
                    Range<int> pageRange = new Range<int>();
                    pageRange.FromValue = int.Parse(match.Groups[1].Value);
                    pageRange.ToValue = int.Parse(match.Groups[2].Value);
                    Range<int> matchRange = new Range<int>();
                    matchRange.FromValue = match.Index;
                    matchRange.ToValue = match.Index + match.Value.Length;
                    pageNums.Add(matchRange, pageRange);
                    match = match.NextMatch();
                }
            }

            if (pageNums.Count > 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Try to volume issues from citation text
        /// </summary>
        /// <param name="citationText">text to search</param>
        /// <param name="volumeIssues">found volume and issue groups keyed by their range</param>
        /// <returns>true if any group was found</returns>
        private bool TryParseVolumeIssues(string citationText, out Dictionary<Range<int>, string> volumeIssues)
        {
            // Same collection scheme as the volume-issue-page search; Parse re-matches the stored
            // text to read groups v and i.
            volumeIssues = new Dictionary<Range<int>, string>();
            Regex regEx = new Regex(this._VolumeIssuePattern);
            Match match = regEx.Match(citationText);       
            while (match.Success)
            {
                string volumeIssue = match.Value;
                Range<int> range = new Range<int>();
                range.FromValue = match.Index;
                range.ToValue = match.Index + match.Value.Length;
                range.ToValue = EncloseStopChars(citationText, range.ToValue);
                volumeIssues.Add(range, volumeIssue);
                match = match.NextMatch();
            }
            if (volumeIssues.Count > 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Try to parse volume from citation text
        /// </summary>
        /// <param name="citationText">text to search</param>
        /// <param name="volumes">found volumes keyed by their range</param>
        /// <returns>true if any volume was found</returns>
        private bool TryParseVolume(string citationText, out Dictionary<Range<int>, int> volumes)
        {
            // Case-insensitive, so "Vol. 12" and "VOLUME 12" both give 12.
            volumes = new Dictionary<Range<int>, int>();
            Regex regEx = new Regex(this._VolumePattern, RegexOptions.IgnoreCase);
            Match match = regEx.Match(citationText);
            while (match.Success)
            {
                int volume = int.Parse(match.Groups["v"].Value);
                Range<int> range = new Range<int>();
                range.FromValue = match.Index;
                range.ToValue = match.Index + match.Value.Length;
                range.ToValue = EncloseStopChars(citationText, range.ToValue);
                volumes.Add(range, volume);
                match = match.NextMatch();
            }

            if (volumes.Count > 0)
                return true;
            else
                return false;
        }
        /// <summary>
        /// Try to parse issue from citation text
        /// </summary>
        /// <param name="citationText">text to search</param>
        /// <param name="issues">found issues keyed by their range</param>
        /// <returns>true if any issue was found</returns>
        private bool TryParseIssue(string citationText, out Dictionary<Range<int>, int> issues)
        {
            // Case-insensitive keyword issues; "No. 4" gives 4.
            issues = new Dictionary<Range<int>, int>();
            Regex regEx = new Regex(this._IssuePattern, RegexOptions.IgnoreCase);
            Match match = regEx.Match(citationText);
            while (match.Success)
            {
                int issue = int.Parse(match.Groups["i"].Value);
                Range<int> range = new Range<int>();
                range.FromValue = match.Index;
                range.ToValue = match.Index + match.Value.Length;
                range.ToValue = EncloseStopChars(citationText, range.ToValue);
                issues.Add(range, issue);
                match = match.NextMatch();
            }
            if (issues.Count > 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Try to parse numbers
        /// </summary>
        /// <param name="citationText">text to search</param>
        /// <param name="numbers">found numbers keyed by their range</param>
        /// <returns>true if any number was found</returns>
        private bool TryParseNumbers(string citationText, out Dictionary<Range<int>, int> numbers)
        {
            numbers = new Dictionary<Range<int>, int>();
            // The stop-character list built below is never used. Every whole-word number that
            // fits an Int32 is collected, and ContainsKey guards against a repeated range.
            Regex regEx = new Regex(@"\b(\d+)\b");
            List<char> stopEncodings = new List<char>();
            foreach (char key in this._StopWordsEncodings.Keys)
            {
                foreach (char item in this._StopWordsEncodings[key])
                {
                    stopEncodings.Add(item);
                }
            }
            for (Match match = regEx.Match(citationText); match.Success; match = match.NextMatch())
            {
                // A digit run that is no Int32, such as a thirteen-digit ISBN, is no volume,
                // issue or page number, so it is passed over.
                int number;
                if (!int.TryParse(match.Groups[1].Value, out number))
                    continue;
                Range<int> range = new Range<int>();
                range.FromValue = match.Index;
                range.ToValue = match.Index + match.Value.Length;
                range.ToValue = EncloseStopChars(citationText, range.ToValue);
                if (!numbers.ContainsKey(range))
                {
                    numbers.Add(range, number);
                }
            }
            if (numbers.Count > 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Try to parse date from citation text
        /// </summary>
        /// <param name="citationText">text to search</param>
        /// <param name="dates">found dates keyed by their range</param>
        /// <returns>true if any date was found</returns>
        private bool TryParseDates(string citationText, out Dictionary<Range<int>, string> dates)
        {
            // Keeps each date text in full, so Parse stores "Mar 15, 2004" in PubDate as written
            // rather than as a parsed date.
            dates = new Dictionary<Range<int>, string>();
            Regex regEx = new Regex(this._DatePattern, RegexOptions.IgnoreCase);
            for (Match match = regEx.Match(citationText); match.Success; match = match.NextMatch())
            {
                string date = match.Value;
                Range<int> range = new Range<int>();
                range.FromValue = match.Index;
                range.ToValue = match.Index + match.Value.Length;
                range.ToValue = EncloseStopChars(citationText, range.ToValue);
                dates.Add(range, date);                
            }
            if (dates.Count > 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Try to parse urls from citation text
        /// </summary>
        /// <param name="citationText">text to search</param>
        /// <param name="urls">found urls keyed by their range</param>
        /// <returns>true if any url was found</returns>
        private bool TryParseUrls(string citationText, out Dictionary<Range<int>, string> urls)
        {
            // The range covers any trailing stop characters, through EncloseStopChars, but the
            // stored URL text does not.
            urls = new Dictionary<Range<int>, string>();
            Regex regEx = new Regex(this._UrlPattern,RegexOptions.IgnoreCase);
            for (Match match = regEx.Match(citationText); match.Success; match = match.NextMatch())
            {
                string url = match.Value;
                Range<int> range = new Range<int>();
                range.FromValue = match.Index;
                range.ToValue = match.Index + match.Value.Length;
                range.ToValue = EncloseStopChars(citationText, range.ToValue);
                urls.Add(range, url);                
            }
            if (urls.Count > 0)
                return true;
            else
                return false;
        }
        #endregion

        #region Helper methods
        /// <summary>
        /// Moves an exclusive end forward over stop characters, testing the character one past the
        /// current end rather than at it. For "2010. Foo" the year ends at 4; text[5] is a space,
        /// so the end becomes 5, then text[6] is 'F' and the loop stops, giving a range that covers
        /// "2010.". Hyphens and brackets are not stop characters, and an end at or past the last
        /// index comes back unchanged.
        /// </summary>
        private int EncloseStopChars(string citationText, int endPosition)
        {
            char[] stopChars = { '.', ' ', ',', ';', ':','?','!', '"' };
            List<char> stopCharList = new List<char>();
            stopCharList.AddRange(stopChars);
            while (endPosition < citationText.Length - 1)
            {
                char endChar = citationText[endPosition + 1];
                if (stopCharList.Contains(endChar))
                {
                    endPosition = endPosition + 1;
                }
                else
                {
                    break;
                }
            }
            return endPosition;
        }
        /// <summary>
        /// Gets if the region is an authors field
        /// </summary>
        /// <param name="regionText">region text, cleaned in place</param>
        /// <param name="numberStr">leading or trailing number removed from the region</param>
        /// <returns>true if the region holds authors</returns>
        private bool IsAuthorsField(ref string regionText,out string numberStr)
        {
            numberStr = string.Empty;
            // Both patterns match the whole region, so a region that starts with a number, such as
            // a reference index, or ends with one after a non-digit is cleared and fails the author
            // test; Parse's later phrase split can still find the names in it. When both are
            // present, numberStr keeps the trailing one.
            Regex firstNumRegex = new Regex(@"^(\d+).+$");
            if (firstNumRegex.IsMatch(regionText))
            {
                numberStr = firstNumRegex.Match(regionText).Groups[1].Value;
                regionText = firstNumRegex.Replace(regionText, "");
            }
            Regex lastNumRegex = new Regex(@"^.+[^\d](\d+)$");
            if (lastNumRegex.IsMatch(regionText))
            {
                numberStr = lastNumRegex.Match(regionText).Groups[1].Value;
                regionText = lastNumRegex.Replace(regionText, "");
            }
            // Authors may be joined by ';', ':' or '&', which the author pattern rejects, so these
            // become commas first; the caller gets the rewritten text back through ref.
            regionText = regionText.Trim();
            regionText = regionText.Replace(";", ",");
            regionText = regionText.Replace(":", ",");
            regionText = regionText.Replace("&", ",");
            Regex authorRegEx = new Regex(this._AuthorListPattern);
            if (authorRegEx.IsMatch(regionText))
            {
                List<char> stopEncodings = new List<char>();
                foreach (char key in this._StopWordsEncodings.Keys)
                {
                    stopEncodings.AddRange(this._StopWordsEncodings[key]);
                }
                // Every stop character, including '.', ',' and '-', splits the list into name
                // pieces, and a piece with more than five space-separated tokens means prose. "
                // Doe A" counts three tokens, since the leading space yields an empty one; "A
                // study of the growth of cells" gives seven and fails.
                String[] textsByStopChars = regionText.Split(stopEncodings.ToArray());
                foreach (string text in textsByStopChars)
                {
                    string[] words = text.Split(' ');

                    if (words.Length > 5)
                        return false;
                }
                return true;
            }
            else
                return false;
        }   

     

        /// <summary>
        /// Gets if the region is a journalname field
        /// </summary>
        /// <param name="regionText">region text, cleaned in place</param>
        /// <param name="numberStr">leading or trailing number removed from the region</param>
        /// <returns>true if the region holds a journal name</returns>
        private bool IsJournalNameField(ref string regionText, out string numberStr)
        {
            // Any region with "et al" is rejected. The cleaning runs through ref, so the caller's
            // text is rewritten even when the test fails.
            numberStr = string.Empty;
            Regex etalRegEx = new Regex(@"\s+et[\s\.]+al[\s;:,\.]*", RegexOptions.IgnoreCase);
            if (etalRegEx.IsMatch(regionText))
                return false;
            // Commas, semicolons and colons at either end become periods, since the journal
            // pattern allows periods but not these; "Nature," passes as "Nature.". The conversion
            // repeats after number removal and trimming, which can expose new end punctuation.
            while (regionText.EndsWith(",") || regionText.EndsWith(";") || regionText.EndsWith(":"))
                regionText = regionText.Substring(0, regionText.Length - 1) + ".";
            while (regionText.StartsWith(",") || regionText.StartsWith(";") || regionText.StartsWith(":"))
                regionText = "." + regionText.Substring(1);

            Regex firstNumRegex=new Regex(@"^(\d+).+$");
            if (firstNumRegex.IsMatch(regionText))
            {
                numberStr = firstNumRegex.Match(regionText).Groups[1].Value;
                // Unlike IsAuthorsField, only the digits are removed here, and every occurrence of
                // them: "Nature 2004" becomes "Nature " and passes once trimmed.
                regionText = regionText.Replace(numberStr, "");
            }
            Regex lastNumRegex = new Regex(@"^.+[^\d](\d+)$");
            if (lastNumRegex.IsMatch(regionText))
            {
                numberStr = lastNumRegex.Match(regionText).Groups[1].Value;
                regionText = regionText.Replace(numberStr, "");
            }
            while (regionText.EndsWith(",") || regionText.EndsWith(";") || regionText.EndsWith(":"))
                regionText = regionText.Substring(0, regionText.Length - 1) + ".";
            while (regionText.StartsWith(",") || regionText.StartsWith(";") || regionText.StartsWith(":"))
                regionText = "." + regionText.Substring(1);
            regionText = regionText.Trim();
            while (regionText.EndsWith(",") || regionText.EndsWith(";") || regionText.EndsWith(":"))
                regionText = regionText.Substring(0, regionText.Length - 1) + ".";
            while (regionText.StartsWith(",") || regionText.StartsWith(";") || regionText.StartsWith(":"))
                regionText = "." + regionText.Substring(1);
            // An empty result fails, since the pattern needs one character; "J. Biol. Chem."
            // passes, but any inner comma, digit or hyphen fails.
            Regex journalRegEx = new Regex(this._JournalNamePattern);
            if (journalRegEx.IsMatch(regionText))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Gets if the region is a title or not
        /// </summary>
        /// <param name="titleText">region text</param>
        /// <returns>true if the region looks like a title</returns>
        private bool IsTitle(string titleText)
        {
            // Needs at least two tokens with a letter and more than three characters after
            // trimming, so "Cell 12(3)" fails with one word while "Gene expression" passes.
            if (GetWordCount(titleText) >= 2 && titleText.Trim().Length > 3)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Counts space-separated tokens holding at least one ASCII letter; "12(3) Cell. x" gives
        /// 2, and extra spaces add only empty tokens, which do not count.
        /// </summary>
        private int GetWordCount(string text)
        {
            int wordCount = 0;
            Regex wordRegEx = new Regex(@"[a-zA-Z]+");
            string[] words = text.Split(' ');
            foreach (string word in words)
            {
                if(wordRegEx.IsMatch(word))
                    wordCount++;
            }
            return wordCount;
        }


        /// <summary>
        /// Subtracts each range in ranges from fromRange and returns the pieces left. Cut pieces
        /// stop one position short of the removed range on each side: removing [5,10) from [0,20)
        /// leaves [0,4) and [11,20). A piece whose end is not above its start is dropped, so
        /// removing [0,5) leaves only [6,20).
        /// </summary>
        private List<Range<int>> Remove(Range<int> fromRange, List<Range<int>> ranges)
        {
            List<Range<int>> tempRanges = new List<Range<int>>() { fromRange };
            foreach (Range<int> removedRange in ranges)
            {
                List<Range<int>> removeList = new List<Range<int>>();
                List<Range<int>> addList = new List<Range<int>>();
                foreach (Range<int> tempRange in tempRanges)
                {
                    // Only the first overlapping piece is cut for each removed range before the
                    // scan moves on; a range overlapping no piece, such as a match from another
                    // region, changes nothing.
                    if (tempRange.OverlapWith(removedRange))
                    {
                        // The four cases: the piece covers the removed range and is split in two,
                        // lies inside it and is dropped, starts before it and keeps its left part,
                        // or ends after it and keeps its right part.
                        if (tempRange.FromValue.CompareTo(removedRange.FromValue) <= 0 && tempRange.ToValue.CompareTo(removedRange.ToValue) >= 0)
                        {
                            if(!removeList.Contains(tempRange))
                                removeList.Add(tempRange);

                            Range<int> newRange = new Range<int>(tempRange.FromValue, (removedRange.FromValue -1));
                            if(newRange.ToValue > newRange.FromValue)
                                addList.Add(newRange);
                            Range<int> newRange2 = new Range<int>((removedRange.ToValue+1), tempRange.ToValue);
                            if (newRange2.ToValue > newRange2.FromValue)
                                addList.Add(newRange2);
                        }
                        else if (tempRange.FromValue.CompareTo(removedRange.FromValue) >= 0 && tempRange.ToValue.CompareTo(removedRange.ToValue) <= 0)
                        {
                            if (!removeList.Contains(tempRange))
                                removeList.Add(tempRange);
                        }
                        else if (tempRange.FromValue.CompareTo(removedRange.FromValue) <= 0 && tempRange.ToValue.CompareTo(removedRange.ToValue) <= 0)
                        {
                            if (!removeList.Contains(tempRange))
                                removeList.Add(tempRange);

                            Range<int> newRange = new Range<int>(tempRange.FromValue, (removedRange.FromValue - 1));
                            if (newRange.ToValue > newRange.FromValue)
                                addList.Add(newRange);
                        }
                        else if (tempRange.FromValue.CompareTo(removedRange.FromValue) >= 0 && tempRange.ToValue.CompareTo(removedRange.ToValue) >= 0)
                        {
                            if (!removeList.Contains(tempRange))
                                removeList.Add(tempRange);
                            Range<int> newRange = new Range<int>((removedRange.ToValue + 1), tempRange.ToValue);
                            if (newRange.ToValue > newRange.FromValue)
                                addList.Add(newRange);
                        }
                        break;
                    }
                }
                if (removeList.Count > 0)
                {
                    foreach (Range<int> range in removeList)
                        tempRanges.Remove(range);
                }
                if (addList.Count > 0)
                {
                    foreach (Range<int> range in addList)
                        tempRanges.Add(range);
                }
            }
            return tempRanges;
        }
        /// <summary>
        /// totalCount is how many of authors and journal are still missing, and each Unknown region
        /// passing either test counts once. A split is needed only when fewer regions pass than
        /// fields are missing; with both set totalCount is 0 and the answer is false. The ref calls
        /// clean only local copies.
        /// </summary>
        private bool NeedToSplit(string citationText, List<Range<int>> unknownRegions, string authors, string journals)
        {
            int totalCount = 2;
            if (!string.IsNullOrEmpty(authors))
                totalCount--;
            if (!string.IsNullOrEmpty(journals))
                totalCount--;
            string numberStr;
            int validCount = 0;
            foreach (Range<int> range in unknownRegions)
            {
                string subText = citationText.Substring(range.FromValue, range.ToValue - range.FromValue);
                if (IsAuthorsField(ref subText,out numberStr))
                {
                    validCount++;
                }
                else if (IsJournalNameField(ref subText, out numberStr))
                {
                    validCount++;
                }
            }
            if (validCount >= totalCount)
                return false;
            else
                return true;
        }
        /// <summary>
        /// Phrase ranges come from SentenceBoundaryUtil and are used relative to text; a null or
        /// empty result gives an empty list, which Parse treats as no phrases.
        /// </summary>
        private List<Range<int>> Split(string text)
        {
            List<Range<int>> ranges = new List<Range<int>>();

            Dictionary<int, Range<int>> phraseRanges = SentenceBoundaryUtil.GetCitationPhraseRanges(text);
            if (phraseRanges != null && phraseRanges.Count > 0)
                ranges.AddRange(phraseRanges.Values);

            return ranges;
        }

        /// <summary>
        /// Rebuilds the offsets that string.Split drops along with the separators: each separator
        /// is one character, so the next piece starts one past the previous end, and an empty piece
        /// from back-to-back separators advances by one. For "a,,b" the ranges are [0,1) and [3,4).
        /// </summary>
        private List<Range<int>> Split(string text, char[] splitters)
        {
            List<Range<int>> ranges = new List<Range<int>>();
            string[] ps = text.Split(splitters);
            int fromPosition = 0;
            foreach (string p in ps)
            {
                if (p.Length == 0)
                {
                    fromPosition = fromPosition + 1;
                }
                else
                {
                    int endPosition = (fromPosition + p.Length);
                    if (endPosition > text.Length)
                        endPosition = text.Length;
                    Range<int> range = new Range<int>(fromPosition, endPosition);
                    ranges.Add(range);
                    fromPosition = endPosition + 1;
                }
            }
            return ranges;
        }

        /// <summary>
        /// Merges the islands that overlap or lie one position apart, grows each source range by
        /// every island touching it, then merges each grown range with earlier results it touches.
        /// The islands list is sorted and pruned in place, which changes the caller's list.
        /// </summary>
        private List<Range<int>> ExpandRanges(List<Range<int>> sourceRanges, List<Range<int>> islands)
        {
            //Union all islands
            islands.Sort();
            List<Range<int>> tempIslands = new List<Range<int>>();
            for (int i = 0; i < islands.Count; i++)
            {
                Range<int> island1 = islands[i];
                int j = i + 1;
                while (j < islands.Count)
                {
                    Range<int> island2 = islands[j];
                    // One position apart counts as touching, matching the one-position gaps Remove
                    // leaves beside a cut: [10,20) and [21,25) are merged with Union.
                    if (island1.OverlapWith(island2) || island1.FromValue == island2.ToValue+1 || island1.ToValue == island2.FromValue - 1)
                    {
                        island1 = island1.Union(island2);
                        islands.Remove(island2);
                    }
                    else
                        j++;
                }
                tempIslands.Add(island1);
            }
            islands = tempIslands;
            List<Range<int>> expandRanges = new List<Range<int>>();
            foreach (Range<int> sourceRange in sourceRanges)
            {
                Range<int> expandRange = new Range<int>(sourceRange.FromValue, sourceRange.ToValue);
                foreach (Range<int> island in islands)
                {                 
                    // A journal at [20,30) and an island at [31,40) are one apart, so the island
                    // is joined with Union.
                    if (expandRange.OverlapWith(island) || expandRange.ToValue == island.FromValue - 1 || expandRange.FromValue == island.ToValue+1)
                        expandRange = expandRange.Union(island);
                }
                int i = 0;
                // A grown range that touches one already in expandRanges absorbs it, and that
                // earlier entry is removed before the grown range is added.
                while (i < expandRanges.Count)
                {
                    Range<int> range = expandRanges[i];
                    if (range.OverlapWith(expandRange) || range.ToValue ==expandRange.FromValue - 1 || range.FromValue == expandRange.ToValue+1)
                    {
                        expandRange = expandRange.Union(range);
                        expandRanges.Remove(range);
                    }
                    else
                        i++;
                }
                expandRanges.Add(expandRange);
            }

            return expandRanges;
        }
        #endregion
    }


}
