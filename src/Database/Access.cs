using System;
using System.Data;

namespace PELDEBEX.ServerCluster.Database
{
    /// <summary>
    /// Runs SQL on the connection that the caller hands in. The connection is opened when closed
    /// and never closed here: it belongs to the caller.
    /// </summary>
    public class Access
    {
        private readonly IDbConnection connection;

        public Access(IDbConnection connection)
        {
            this.connection = connection;
            if (connection.State == ConnectionState.Closed)
                connection.Open();
        }

        /// <summary>
        /// Runs a statement that returns no rows.
        /// </summary>
        public void ExecuteCommand(string sql, Parameters parameters)
        {
            using (var command = CreateCommand(sql, parameters, ConnectionTimeout.DefaultTimeout))
            {
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// A command for the SQL with the parameters bound; null parameters bind none. The timeout
        /// is in seconds.
        /// </summary>
        internal IDbCommand CreateCommand(string sql, Parameters parameters, int timeout)
        {
            var command = connection.CreateCommand();
            command.CommandText = sql;
            command.CommandTimeout = timeout;
            foreach (var parameter in parameters ?? new Parameters())
            {
                var dbParameter = command.CreateParameter();
                dbParameter.ParameterName = parameter.Key;
                dbParameter.Value = parameter.Value ?? DBNull.Value;
                command.Parameters.Add(dbParameter);
            }
            return command;
        }
    }
}
