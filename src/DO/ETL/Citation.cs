/*
 * Holds the parts of one parsed citation as plain strings, each a get/set property over its own
 * field. A part the text lacks can stay null, as the extractor tests expect for
 * BookTitleOrMeetingName.
 */
namespace DO.ETL
{
    /// <summary>
    /// The parts of one parsed citation.
    /// </summary>
    public class Citation
    {
        #region Properties

        private string _Authors;
        public string Authors
        {
            get { return _Authors; }
            set { _Authors = value; }
        }

        private string _Title;
        public string Title
        {
            get { return _Title; }
            set { _Title = value; }
        }

        private string _Journal;
        public string Journal
        {
            get { return _Journal; }
            set { _Journal = value; }
        }

        /// <summary>
        /// Kept as written in the citation, for example "Mar 5, 2001" or "Mar 2005", not turned
        /// into a date value.
        /// </summary>
        private string _PubDate;
        public string PubDate
        {
            get { return _PubDate; }
            set { _PubDate = value; }
        }

        /// <summary>
        /// Text such as "15", not a number, so volumes that aren't digits still fit.
        /// </summary>
        private string _Volume;
        public string Volume
        {
            get { return _Volume; }
            set { _Volume = value; }
        }

        private string _Issue;
        public string Issue
        {
            get { return _Issue; }
            set { _Issue = value; }
        }

        /// <summary>
        /// The page span as one string, for example "45-67", not split into first and last page.
        /// </summary>
        private string _Pages;
        public string Pages
        {
            get { return _Pages; }
            set { _Pages = value; }
        }

        private string _BookTitleOrMeetingName;
        public string BookTitleOrMeetingName
        {
            get { return _BookTitleOrMeetingName; }
            set { _BookTitleOrMeetingName = value; }
        }

        #endregion
    }
}
