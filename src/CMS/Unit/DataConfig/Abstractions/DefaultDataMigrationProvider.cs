/*
 * Holds a column-type override that sets a define's Type when both its table and field match. It
 * also holds CreateMigratorOptions, a holder for a Keys array.
 */
using FastBIRe;

namespace CMS.Unit.DataConfig.Abstractions;

public class DefaultDataMigrationProvider : IDataMigrationProvider
{
    public DefaultDataMigrationProvider(string tableId, string fieldName, string type)
    {
        TableId = tableId;
        FieldName = fieldName;
        Type = type;
    }

    public string TableId { get; }
    public string FieldName { get; }
    public string Type { get; }

    public void Modify(string tableName, TableColumnDefine define)
    {
        if (tableName == TableId && define.Field == FieldName)
        {
            define.Type = Type;
        }
    }
}

public class CreateMigratorOptions
{
    public string[] Keys { get; set; }
}
