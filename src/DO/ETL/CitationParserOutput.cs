/*
 * Carries the two counts of a finished run together with the component ID and job ticket kept by
 * ResultBase. The counts are set only by the constructor and are read-only afterwards.
 */
namespace DO.ETL
{
    using System;
    using DO.Workflows;

    /// <summary>
    /// The result of one citation parser run.
    /// </summary>
    public class CitationParserOutput : ResultBase
    {
        #region Properties

        /// <summary>
        /// Counts rows read, including ones that gave no citation; the worker test expects 150 here
        /// against 148 found.
        /// </summary>
        private int _RecordsProcessed;
        public int RecordsProcessed
        {
            get { return _RecordsProcessed; }
        }

        private int _CitationsFound;
        public int CitationsFound
        {
            get { return _CitationsFound; }
        }

        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public CitationParserOutput(Guid componentID, Guid jobTicket, int recordsProcessed, int citationsFound)
            : base(componentID, jobTicket)
        {
            _RecordsProcessed = recordsProcessed;
            _CitationsFound = citationsFound;
        }
    }
}
