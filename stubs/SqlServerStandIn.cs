// SQL Server stand-in: no SQL Server runs on these machines, so this registers SQLite
// (Microsoft.Data.Sqlite) under the SqlClient invariant name that DbUtil opens its connections
// with. Connection strings used with it add Cache=Shared, so that the worker's open reader and
// the writes made on a second connection don't lock each other out.
namespace Stubs
{
    using System.Data.Common;
    using Microsoft.Data.Sqlite;

    /// <summary>
    /// Registers SQLite in place of SQL Server.
    /// </summary>
    public static class SqlServerStandIn
    {
        public static void Register()
        {
            DbProviderFactories.RegisterFactory("System.Data.SqlClient", SqliteFactory.Instance);
        }
    }
}
