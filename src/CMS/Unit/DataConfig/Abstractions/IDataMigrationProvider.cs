/*
 * Receives a table name and a FastBIRe TableColumnDefine to change during migration.
 */
using FastBIRe;

namespace CMS.Unit.DataConfig.Abstractions
{
    /// <summary>
    /// 数据库迁移提供者 , 用于修改迁移表
    /// </summary>
    public interface IDataMigrationProvider
    {
        void Modify(string tableName, TableColumnDefine define);
    }
}
