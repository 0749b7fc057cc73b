/*
 * Runs the instruction's SQL query, reads each row's key and citation text, parses every non-null
 * citation with a rule-based extractor, and writes the parsed parts back to the columns the
 * instruction names. Progress is reported every 100 rows. A completed run builds an output holding
 * the row and citation counts, and failures are raised through the error event. The instruction
 * must be set before StartWork runs, since that method reads its connection name, query and field
 * names.
 */
using System;
using System.Configuration;
using System.Data;

using Common;

using DAL.ETL;
using DO.ETL;
using DO.Workflows;

namespace BLL.ETL {
	/// <summary>
	/// Reads citation source data, parses each reference and saves the parsed parts.
	/// </summary>

	public class CitationParserWorker : WorkerBase	{

		private CitationParserInstruction _Instruction;
		public override InstructionBase Instruction {
			get {
				return _Instruction;
			}
			// The cast throws InvalidCastException if any other instruction type is assigned.
			set { _Instruction = (CitationParserInstruction) value; }
		}

		private CitationParserOutput _Output;
		public override ResultBase Output {
			get {
				return _Output;
			}
		}

		public override Type ComponentType {get {return typeof(DO.ETL.CitationParserComponent);}}
		public override Type InstructionType {get {return typeof(DO.ETL.CitationParserInstruction);}}

		#region Events' handling
		public override event WorkerFinished WorkerFinishedEvent;
		public override event WorkerHasError WorkerErredEvent;
		public override event WorkerStatusChanged WorkerStatusChangedEvent;
		#endregion

		protected override void StartWork() {
	
			IDataReader rdr = null;
			try {

				string ConnStr = ConfigurationManager.ConnectionStrings[_Instruction.ConnName].ConnectionString;
				// The total comes from a separate count query run before reading, and serves only
				// as the denominator of the progress percentage.
				int totCount = DbUtil.GetTableRecordCount(DataProviderType.SqlServer, ConnStr, _Instruction.SQL);

				rdr = CitationParserDALC.GetCitationText(_Instruction.ConnName, _Instruction.SQL);
				if (rdr ==null) throw new Exception("Unable to retrieve citation source data");
	
				int iter = 0;
				int citationCnt = 0;
				while (rdr.Read()) {

					// A key that does not parse as an int throws here, which ends the whole run
					// through the catch below.
					int recID = int.Parse(rdr[_Instruction.KeyField].ToString());

					if (! rdr[_Instruction.CitationField].Equals(DBNull.Value)) {

						string srcText = rdr[_Instruction.CitationField].ToString();
						Citation citation;
						// A failed parse does not stop the loop: the row is skipped and not
						// counted as a citation.
						bool result = TryParseCitation(srcText, out citation);

						if (result) {

							CitationParserDALC.SaveParserResult (
								_Instruction.ConnName, 
								_Instruction.SrcKeyField, 
								recID, 
								_Instruction.PubTimeField,
								citation.PubDate,
								_Instruction.JournalNameField,
								citation.Journal,
								_Instruction.BookTitleMeetingField,
								citation.BookTitleOrMeetingName,
								_Instruction.TitleField,
								citation.Title,
								_Instruction.AuthorsField,
								citation.Authors,
								_Instruction.VolumeField,
								citation.Volume,
								_Instruction.IssueField,
								citation.Issue,
								_Instruction.PageField,
								citation.Pages
								);

							citationCnt++;
						}
					}

					iter++;

					// Status is raised only on every hundredth row; for example, after 300 of 1200
					// rows, percentCompleted is 300 * 100 / 1200 = 25.
					if ( iter % 100 == 0 && WorkerStatusChangedEvent != null ) {
						string text = string.Format("Processed {0} of {1} records, {2} citations found", iter, totCount, citationCnt);
						int percentCompleted = (iter * 100) / totCount;
						WorkerStatusChangedEvent(this.JobTicket, this.GetType(), _Instruction, base.WorkflowName, base.ComponentName, text, percentCompleted);
					}
				}

				// The output is built only once every row has been read, so an error leaves it
				// unchanged.
				_Output = new CitationParserOutput(_Instruction.ComponentID, this.JobTicket, iter, citationCnt);

				if (WorkerFinishedEvent != null)
					WorkerFinishedEvent(this.JobTicket, this.GetType(), _Instruction, _Output);

				rdr.Close();
	
			} catch(Exception x) {
				// Errors caught here end the run and are reported with true, unlike parse errors,
				// which are reported with false. The reader, and with it the connection, is closed first.
				if (rdr != null) rdr.Close();
				if (WorkerErredEvent != null)
					WorkerErredEvent(this.JobTicket, this.GetType(), Instruction, x.ToString(), true);
			}
		}

		/// <summary>
		/// A new extractor is created for each call. Any exception is reported as non-fatal
		/// (false), and the method then returns false with result left as an empty Citation.
		/// </summary>
		private bool TryParseCitation(string citationText, out Citation result) {
			result = new Citation();

			try {
				RuleBasedCitationExtractor extractor = new RuleBasedCitationExtractor();
				result = extractor.Parse(citationText);
				return true;

			} catch (Exception x) {
				if (WorkerErredEvent != null)
					WorkerErredEvent(this.JobTicket, this.GetType(), _Instruction, x.ToString(), false);
			}

			return false;
		}
	}

	public enum CitationField  {Unknown, AuthorList, Title , JournalMeetingBookSiteRefName , VolumeIssuePage , VolumeIssue , Volume, 
								  Issue, Pages, Url, PubYear, Date, Location};
}
