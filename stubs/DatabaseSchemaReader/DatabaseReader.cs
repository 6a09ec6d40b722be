// Stand-in for the DatabaseSchemaReader library, which is not served here: SQLite only, written
// from the calls of CMS.Unit.DataConfig.Abstractions. Reads a table's columns.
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
            if (Connection.State != ConnectionState.Open)
            {
                Connection.Open();
            }

            using var command = Connection.CreateCommand();
            command.CommandText = "SELECT name, type FROM pragma_table_info(@table)";
            var parameter = command.CreateParameter();
            parameter.ParameterName = "@table";
            parameter.Value = name;
            command.Parameters.Add(parameter);
            var table = new DatabaseTable();
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    table.Columns.Add(new DatabaseColumn
                    {
                        Name = reader.GetString(0),
                        DataType = new DataType(reader.GetString(1))
                    });
                }
            }

            return table.Columns.Count == 0 ? null : table;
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
