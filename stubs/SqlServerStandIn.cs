// Stand-in for SQL Server, which can't run here: an in-memory SQLite database whose commands turn the
// T-SQL that this project sends into SQLite's dialect. It is not part of the library.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace Stubs
{
    /// <summary>
    /// A connection to a private in-memory database that lives as long as the connection is open.
    /// </summary>
    public class SqlServerStandIn : SqliteConnection
    {
        public SqlServerStandIn()
            : base("Data Source=:memory:")
        {
        }

        protected override DbCommand CreateDbCommand()
        {
            return new TranslatingCommand { Connection = this };
        }
    }

    /// <summary>
    /// Rewrites each command's T-SQL into SQLite's dialect and binds Guids as their ToString() text.
    /// </summary>
    public class TranslatingCommand : SqliteCommand
    {
        public override string CommandText
        {
            get { return base.CommandText; }
            set { base.CommandText = Translate(value ?? string.Empty); }
        }

        protected override DbParameter CreateDbParameter()
        {
            return new GuidAsTextParameter();
        }

        /// <summary>
        /// Splits a batch into its statements, which T-SQL needs no ";" between, and rewrites each.
        /// </summary>
        private static string Translate(string sql)
        {
            var statements = new List<string>();
            var depth = 0;
            var start = 0;
            foreach (Match token in Regex.Matches(sql, @"[()]|(?<!\bUNION\s+)\b(?:SELECT|DROP)\b", RegexOptions.IgnoreCase))
            {
                if (token.Value == "(")
                    depth++;
                else if (token.Value == ")")
                    depth--;
                else if (depth == 0 && sql.Substring(start, token.Index - start).Trim().Trim(';').Length > 0)
                {
                    statements.Add(sql.Substring(start, token.Index - start));
                    start = token.Index;
                }
            }
            statements.Add(sql.Substring(start));
            return string.Join(";\n", statements.Select(TranslateStatement));
        }

        private static string TranslateStatement(string statement)
        {
            statement = statement.Trim().TrimEnd(';').Replace("[dbo].", string.Empty);
            var top = Regex.Match(statement, @"\bTOP\s+(\d+)\s", RegexOptions.IgnoreCase);
            if (top.Success)
                statement = statement.Remove(top.Index, top.Length) + " LIMIT " + top.Groups[1].Value;
            statement = Regex.Replace(statement, @"^(SELECT\b.*?)\bINTO\s+#(\w+)", "CREATE TEMP TABLE $2 AS $1",
                                      RegexOptions.IgnoreCase | RegexOptions.Singleline);
            return Regex.Replace(statement, @"#(\w+)", "$1");
        }
    }

    /// <summary>
    /// Microsoft.Data.Sqlite would bind a Guid as a blob or as upper-case text; the SQL of this project
    /// writes Guids in their lower-case ToString() form.
    /// </summary>
    public class GuidAsTextParameter : SqliteParameter
    {
        public override object Value
        {
            get { return base.Value; }
            set { base.Value = value is Guid ? value.ToString() : value; }
        }
    }
}
