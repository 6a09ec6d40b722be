// Stand-in for the DatabaseSchemaReader library, which is not served here: SQLite only, written
// from the calls of CMS.Unit.DataConfig.Abstractions. Reads a table's columns and the triggers.
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using DatabaseSchemaReader.DataSchema;

namespace DatabaseSchemaReader
{
    public class DatabaseReader
    {
        public DatabaseReader(DbConnection connection)
        {
            Connection = connection;
        }

        public DbConnection Connection { get; }

        /// <summary>
        /// The table with its columns, or null when there is no such table.
        /// </summary>
        public DatabaseTable Table(string name)
        {
            var table = new DatabaseTable();
            table.Columns.AddRange(Query("SELECT name, type FROM pragma_table_info(@value)", name)
                .Select(x => new DatabaseColumn { Name = x[0], DataType = new DataType(x[1]) }));
            return table.Columns.Count == 0 ? null : table;
        }

        /// <summary>
        /// The name and the statement of each trigger in the database.
        /// </summary>
        public List<string[]> Triggers()
        {
            return Query("SELECT name, sql FROM sqlite_master WHERE type = @value", "trigger");
        }

        private List<string[]> Query(string sql, string value)
        {
            if (Connection.State != ConnectionState.Open)
            {
                Connection.Open();
            }

            using var command = Connection.CreateCommand();
            command.CommandText = sql;
            var parameter = command.CreateParameter();
            parameter.ParameterName = "@value";
            parameter.Value = value;
            command.Parameters.Add(parameter);
            using var reader = command.ExecuteReader();
            var rows = new List<string[]>();
            while (reader.Read())
            {
                rows.Add(new[] { reader.GetString(0), reader.GetString(1) });
            }

            return rows;
        }
    }
}

namespace DatabaseSchemaReader.DataSchema
{
    public class DatabaseTable
    {
        public List<DatabaseColumn> Columns { get; } = new List<DatabaseColumn>();

        public DatabaseColumn FindColumn(string name)
        {
            return Columns.FirstOrDefault(x => x.Name == name);
        }
    }

    public class DatabaseColumn
    {
        public string Name { get; set; }
        public DataType DataType { get; set; }
    }

    public class DataType
    {
        public DataType(string typeName)
        {
            TypeName = typeName;
        }

        /// <summary>
        /// The declared type, such as VARCHAR(255).
        /// </summary>
        public string TypeName { get; }

        /// <summary>
        /// True for SQLite's text affinity: a declared type holding CHAR, CLOB or TEXT.
        /// </summary>
        public bool IsString => new[] { "CHAR", "CLOB", "TEXT" }
            .Any(x => TypeName.ToUpperInvariant().Contains(x));
    }
}
