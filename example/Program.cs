/*
 * Runs the citation parser worker once from the console. It maps the SqlClient provider name to
 * SQLite, then fills an instruction that points at the "Citations" connection and names the source
 * and result columns. It wires three handlers that print progress, the final counts and errors,
 * and calls DoWork last, so every handler is in place before work starts.
 */
namespace Example
{
    using System;
    using BLL.ETL;
    using DO.ETL;
    using Stubs;

    /// <summary>
    /// Does the workflow host's part: sets the citation parser worker going on the database
    /// named "Citations" in App.config and prints what it reports.
    /// </summary>
    public class Program
    {
        public static void Main()
        {
            // Must run before DoWork. DbUtil gets every connection from DbProviderFactories under
            // the name System.Data.SqlClient, and Register puts SQLite's factory under that name;
            // without it GetFactory throws.
            SqlServerStandIn.Register();

            CitationParserWorker worker = new CitationParserWorker();
            // KeyField and CitationField must name columns that SQL returns. The other Field
            // values name columns of the result table, which SaveParserResult puts into its insert
            // text as they stand.
            worker.Instruction = new CitationParserInstruction()
            {
                ComponentID = Guid.NewGuid(),
                ConnName = "Citations",
                SQL = "select ID, CitationText from Citations",
                KeyField = "ID",
                CitationField = "CitationText",
                SrcKeyField = "SrcID",
                PubTimeField = "PubTime",
                JournalNameField = "JournalName",
                BookTitleMeetingField = "BookTitleMeeting",
                TitleField = "Title",
                AuthorsField = "Authors",
                VolumeField = "Volume",
                IssueField = "Issue",
                PageField = "Pages"
            };
            worker.JobTicket = Guid.NewGuid();
            worker.WorkflowName = "Citation ETL";
            worker.ComponentName = "Citation Parser";
            worker.WorkerStatusChangedEvent += (ticket, workerType, instruction, workflowName, componentName, message, percent) =>
                Console.WriteLine("{0}/{1}: {2} ({3}%)", workflowName, componentName, message, percent);
            // The cast assumes the finished output is a CitationParserOutput, the type that
            // carries the two counts printed here.
            worker.WorkerFinishedEvent += (ticket, workerType, instruction, output) =>
                Console.WriteLine("Finished: {0} records processed, {1} citations found",
                    ((CitationParserOutput) output).RecordsProcessed, ((CitationParserOutput) output).CitationsFound);
            worker.WorkerErredEvent += (ticket, workerType, instruction, error, isFatal) =>
                Console.WriteLine("{0}: {1}", isFatal ? "Fatal error" : "Error", error);
            worker.DoWork();
        }
    }
}
