/*
 * Runs CitationParserWorker end to end against SQLite, reached through the SqlClient provider
 * name. Each test fills a database over a connection it keeps open, runs the worker through Run,
 * and checks what the three events delivered into the per-test lists and which rows reached
 * CitationParserResult. One test loads 150 rows, one of them null and one FailingCitation; the
 * other points the SQL at a table that does not exist.
 */
namespace CitationParser.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.IO;
    using BLL.ETL;
    using DO.ETL;
    using Microsoft.Data.Sqlite;
    using Stubs;
    using Xunit;

    /// <summary>
    /// Runs the worker as the example does, on an in-memory SQLite database through the SQL
    /// Server stand-in. The database lives while the test holds a connection to it.
    /// </summary>
    public class CitationParserWorkerTests
    {
        /// <summary>
        /// Together with the null text at ID 7, this is one of the two rows the test expects to
        /// leave nothing saved. Its page number, 99999999999, is larger than Int32.MaxValue.
        /// </summary>
        private const string FailingCitation = "Smith J, Lee K. A study. Nature, pp. 99999999999-2";

        private static readonly string[] _Citations =
        {
            "Jones P. Another paper on genomics analysis tools. Genome Research. Mar 2005, 15(3):45-67",
            "Doe J. Open data on the web. http://example.org/data.html",
            "Wu T. Rule based parsing of 3 reference styles. 12(3):45-67"
        };

        /// <summary>
        /// xUnit builds a new instance for each test, so these lists start empty in every test.
        /// </summary>
        private List<string> _Progress = new List<string>();
        private List<bool> _Errors = new List<bool>();
        private List<CitationParserOutput> _Finished = new List<CitationParserOutput>();

        /// <summary>
        /// Registration comes before any Run, so the worker's connections open SQLite.
        /// </summary>
        public CitationParserWorkerTests()
        {
            SqlServerStandIn.Register();
        }

        [Fact]
        public void Run_SavesEachParsedCitationAndReports()
        {
            Dictionary<int, string> source = new Dictionary<int, string>();
            // IDs cycle through _Citations by id % 3 (1 gives the second entry, 2 the third, 3 the
            // first), except ID 7, which is null, and ID 8.
            for (int id = 1; id <= 150; id++)
                source[id] = id == 7 ? null : id == 8 ? FailingCitation : _Citations[id % _Citations.Length];

            using (SqliteConnection db = OpenDatabase())
            {
                // Builds the result table from the schema script copied next to the test binaries,
                // so the columns named in Run exist.
                Execute(db, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "DAL", "ETL", "CitationParserResult.sql")));
                Execute(db, "create table Citations (ID int, CitationText nvarchar(4000))");
                foreach (KeyValuePair<int, string> row in source)
                    Execute(db, "insert into Citations values (@p0, @p1)", row.Key, row.Value);

                Run("select ID, CitationText from Citations");

                // Exactly one error, and not fatal, so the run goes on and still raises the
                // finished event.
                Assert.Equal(new[] { false }, _Errors);
                // One progress report is expected. 98 is IDs 1 to 100 minus 7 and 8, and 66 is 100
                // of 150 as a percent with the fraction dropped (66.67 becomes 66).
                Assert.Equal(new[] { "Processed 100 of 150 records, 98 citations found: 66" }, _Progress);
                CitationParserOutput output = Assert.Single(_Finished);
                Assert.Equal(150, output.RecordsProcessed);
                // 148 is the 150 rows minus IDs 7 and 8.
                Assert.Equal(148, output.CitationsFound);

                SqliteCommand cmd = db.CreateCommand();
                cmd.CommandText = "select SrcID, Authors, Title, JournalName, PubTime, Volume, Issue, Pages, BookTitleMeeting from CitationParserResult order by SrcID";
                List<int> savedIDs = new List<int>();
                using (SqliteDataReader rdr = cmd.ExecuteReader())
                {
                    while (rdr.Read())
                    {
                        savedIDs.Add(rdr.GetInt32(0));
                        // Each saved row is compared with the extractor's own result for the same
                        // text, so this checks saving and column mapping, not parse quality.
                        Citation expected = new RuleBasedCitationExtractor().Parse(source[rdr.GetInt32(0)]);
                        string[] saved = new string[8];
                        // Columns 1 to 8 follow the select order, which matches the order of the
                        // expected array below; a NULL column reads back as null.
                        for (int i = 0; i < saved.Length; i++)
                            saved[i] = rdr.IsDBNull(i + 1) ? null : rdr.GetString(i + 1);
                        Assert.Equal(new[] { expected.Authors, expected.Title, expected.Journal, expected.PubDate, expected.Volume,
                            expected.Issue, expected.Pages, expected.BookTitleOrMeetingName }, saved);
                    }
                }
                Assert.Equal(148, savedIDs.Count);
                Assert.DoesNotContain(7, savedIDs);
                Assert.DoesNotContain(8, savedIDs);
            }
        }

        [Fact]
        public void Run_MissingTable_EndsInOneFatalError()
        {
            // The database is open but has no tables, so the worker's select fails.
            using (SqliteConnection db = OpenDatabase())
            {
                Run("select ID, CitationText from NoSuchTable");
            }
            // The expected outcome is a single fatal error and no finished event.
            Assert.Equal(new[] { true }, _Errors);
            Assert.Empty(_Finished);
        }

        /// <summary>
        /// Uses the same column names as the example's instruction. The database connection held by
        /// the caller must stay open for the whole call.
        /// </summary>
        private void Run(string sql)
        {
            CitationParserWorker worker = new CitationParserWorker();
            worker.Instruction = new CitationParserInstruction()
            {
                ConnName = "Citations",
                SQL = sql,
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
            worker.WorkerStatusChangedEvent += (ticket, workerType, instruction, workflowName, componentName, message, percent) =>
                _Progress.Add(message + ": " + percent);
            worker.WorkerErredEvent += (ticket, workerType, instruction, error, isFatal) => _Errors.Add(isFatal);
            worker.WorkerFinishedEvent += (ticket, workerType, instruction, output) => _Finished.Add((CitationParserOutput) output);
            worker.DoWork();
        }

        private static SqliteConnection OpenDatabase()
        {
            // Opens the "Citations" connection directly as SQLite, not through the factory, on the
            // same connection string the worker gets from the config.
            SqliteConnection db = new SqliteConnection(ConfigurationManager.ConnectionStrings["Citations"].ConnectionString);
            db.Open();
            return db;
        }

        private static void Execute(SqliteConnection db, string sql, params object[] values)
        {
            SqliteCommand cmd = db.CreateCommand();
            cmd.CommandText = sql;
            for (int i = 0; i < values.Length; i++)
                cmd.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
            cmd.ExecuteNonQuery();
        }
    }
}
