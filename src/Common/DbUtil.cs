namespace Common
{
    using System;
    using System.Collections.Generic;
    using System.Data.Common;

    /// <summary>
    /// Database helpers. Connections come from System.Data.Common.DbProviderFactories, so the
    /// host registers the factory for each provider's invariant name.
    /// </summary>
    public static class DbUtil
    {
        private static readonly Dictionary<DataProviderType, string> _InvariantNames = new Dictionary<DataProviderType, string>()
        {
            { DataProviderType.SqlServer, "System.Data.SqlClient" }
        };

        #region Public Methods

        /// <summary>
        /// Opens a connection through the factory registered for the provider.
        /// </summary>
        public static DbConnection OpenConnection(DataProviderType providerType, string connStr)
        {
            DbProviderFactory factory = DbProviderFactories.GetFactory(_InvariantNames[providerType]);
            DbConnection conn = factory.CreateConnection();
            conn.ConnectionString = connStr;
            conn.Open();
            return conn;
        }

        /// <summary>
        /// How many rows the given SQL returns.
        /// </summary>
        public static int GetTableRecordCount(DataProviderType providerType, string connStr, string sql)
        {
            using (DbConnection conn = OpenConnection(providerType, connStr))
            using (DbCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = "select count(*) from (" + sql + ") t";
                return Convert.ToInt32(cmd.ExecuteScalar());
            }
        }

        #endregion
    }
}
