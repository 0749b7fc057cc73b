namespace DAL.ETL
{
    using System;
    using System.Configuration;
    using System.Data;
    using System.Data.Common;
    using Common;

    /// <summary>
    /// Reads citation source rows and saves parsed citations. Connections are named in the
    /// config's connectionStrings.
    /// </summary>
    public static class CitationParserDALC
    {
        /// <summary>
        /// The table that parsed citations are saved to; its schema is CitationParserResult.sql.
        /// </summary>
        private const string ResultTableName = "CitationParserResult";

        #region Public Methods

        /// <summary>
        /// Runs the SQL and returns the open reader; closing the reader closes its connection.
        /// </summary>
        public static IDataReader GetCitationText(string connName, string sql)
        {
            DbConnection conn = OpenConnection(connName);
            DbCommand cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            return cmd.ExecuteReader(CommandBehavior.CloseConnection);
        }

        /// <summary>
        /// Inserts one parsed citation into the given columns of the result table.
        /// </summary>
        public static void SaveParserResult(string connName, string srcKeyField, int recID, string pubTimeField, string pubTime,
            string journalNameField, string journal, string bookTitleMeetingField, string bookTitleMeeting, string titleField, string title,
            string authorsField, string authors, string volumeField, string volume, string issueField, string issue, string pageField, string pages)
        {
            string[] fields = { srcKeyField, pubTimeField, journalNameField, bookTitleMeetingField, titleField, authorsField, volumeField, issueField, pageField };
            object[] values = { recID, pubTime, journal, bookTitleMeeting, title, authors, volume, issue, pages };
            string[] paramNames = new string[fields.Length];
            using (DbConnection conn = OpenConnection(connName))
            using (DbCommand cmd = conn.CreateCommand())
            {
                for (int i = 0; i < fields.Length; i++)
                {
                    DbParameter param = cmd.CreateParameter();
                    param.ParameterName = paramNames[i] = "@p" + i;
                    param.Value = values[i] ?? DBNull.Value;
                    cmd.Parameters.Add(param);
                }
                cmd.CommandText = string.Format("insert into {0} ({1}) values ({2})", ResultTableName, string.Join(", ", fields), string.Join(", ", paramNames));
                cmd.ExecuteNonQuery();
            }
        }

        #endregion

        private static DbConnection OpenConnection(string connName)
        {
            return DbUtil.OpenConnection(DataProviderType.SqlServer, ConfigurationManager.ConnectionStrings[connName].ConnectionString);
        }
    }
}
