using System;
using System.IO;
using PELDEBEX.ServerCluster.Database;
using Stubs;

namespace PELDEBEX.ServerCluster.Opportunity.Tests
{
    /// <summary>
    /// Each test gets its own empty database: the stand-in with the shipped schema applied.
    /// </summary>
    public abstract class DatabaseTest : IDisposable
    {
        private readonly SqlServerStandIn connection = new SqlServerStandIn();
        protected readonly Access Access;

        protected DatabaseTest()
        {
            Access = new Access(connection);
            Access.ExecuteCommand(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Database", "Schema.sql")), null);
        }

        public void Dispose()
        {
            connection.Dispose();
        }
    }
}
