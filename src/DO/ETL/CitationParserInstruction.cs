/*
 * Names everything one parser run reads and writes. ConnName and SQL choose the source rows, and
 * KeyField and CitationField pick their columns. The remaining Field properties name the result
 * columns that each parsed part and the source key go to. All properties are plain get/set with no
 * checks, so an empty or missing name shows up only when the database rejects the statement built
 * from it.
 */
namespace DO.ETL
{
    using DO.Workflows;

    /// <summary>
    /// What the citation parser reads: the connection, the source SQL with its key and citation
    /// columns, and the result columns that each parsed part is saved to.
    /// </summary>
    public class CitationParserInstruction : InstructionBase
    {
        #region Properties

        /// <summary>
        /// The key of an entry under connectionStrings in the config, which CitationParserDALC
        /// looks up for every connection it opens.
        /// </summary>
        private string _ConnName;
        public string ConnName
        {
            get { return _ConnName; }
            set { _ConnName = value; }
        }

        /// <summary>
        /// Any select returning the key and citation columns. When counted with
        /// DbUtil.GetTableRecordCount, it is wrapped as "select count(*) from (SQL) t", so it must
        /// also work as a subquery.
        /// </summary>
        private string _SQL;
        public string SQL
        {
            get { return _SQL; }
            set { _SQL = value; }
        }

        private string _KeyField;
        public string KeyField
        {
            get { return _KeyField; }
            set { _KeyField = value; }
        }

        private string _CitationField;
        public string CitationField
        {
            get { return _CitationField; }
            set { _CitationField = value; }
        }

        /// <summary>
        /// The result column that receives the source row's key; SaveParserResult binds that key as
        /// an int.
        /// </summary>
        private string _SrcKeyField;
        public string SrcKeyField
        {
            get { return _SrcKeyField; }
            set { _SrcKeyField = value; }
        }

        /// <summary>
        /// SaveParserResult joins this and the other result column names into its insert text
        /// unquoted, so each must be a valid column of CitationParserResult, while the values go in
        /// as parameters.
        /// </summary>
        private string _PubTimeField;
        public string PubTimeField
        {
            get { return _PubTimeField; }
            set { _PubTimeField = value; }
        }

        private string _JournalNameField;
        public string JournalNameField
        {
            get { return _JournalNameField; }
            set { _JournalNameField = value; }
        }

        private string _BookTitleMeetingField;
        public string BookTitleMeetingField
        {
            get { return _BookTitleMeetingField; }
            set { _BookTitleMeetingField = value; }
        }

        private string _TitleField;
        public string TitleField
        {
            get { return _TitleField; }
            set { _TitleField = value; }
        }

        private string _AuthorsField;
        public string AuthorsField
        {
            get { return _AuthorsField; }
            set { _AuthorsField = value; }
        }

        private string _VolumeField;
        public string VolumeField
        {
            get { return _VolumeField; }
            set { _VolumeField = value; }
        }

        private string _IssueField;
        public string IssueField
        {
            get { return _IssueField; }
            set { _IssueField = value; }
        }

        private string _PageField;
        public string PageField
        {
            get { return _PageField; }
            set { _PageField = value; }
        }

        #endregion
    }
}
