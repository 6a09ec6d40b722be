/*
 * Contract for filing tables kept in folders, each with fields, triggers, cache limits and storage
 * retention settings. Like the aggregate service, it extends IDataTableServiceBase for row
 * operations. It adds listing of all tables or of one folder, replicas, and the setup and release
 * of data pipelines.
 */
using CMS.Framework.DataPipline.Models;
using CMS.Unit.DataConfig.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CMS.Unit.DataConfig.Abstractions
{
    public interface IFilingTableService : IDataTableServiceBase
    {
        Task<FilingTable> GetFilingTableAsync(Guid id);

        Task<IEnumerable<FilingTable>> GetFilingTablesAsync();

        Task<List<FilingTable>> GetFilingTablesAsync(Guid folderId);

        /// <summary>
        /// The optional settings delegate receives the FilingTable being added and defaults to
        /// null.
        /// </summary>
        Task<FilingTable> AddFilingTableAsync(Guid folderId, string name, int sort, Action<FilingTable> settings = null);

        Task<bool> SwitchAsync(Guid filingTableId);

        Task CleanupAsync(Guid filingTableId);

        Task<FilingTable> RenameFilingTableAsync(Guid filingTableId, string name);


        Task<List<FilingTableField>> GetFilingTableFieldsAsync(Guid filingTableId, bool queryHeader);

        /// <summary>
        /// This overload looks fields up by relative field ids instead of by table.
        /// </summary>
        Task<List<FilingTableField>> GetFilingTableFieldsAsync(string[] relativeFieldIds);

        Task<FilingTableField> GetFilingTableFieldAsync(string id);

        Task<List<FilingTableTrigger>> GetFilingTableTriggersAsync(Guid filingTableId);

        Task SetFilingTableFieldsAsync(Guid filingTableId, List<FilingTableField> filingTableFields);

        /// <summary>
        /// 设置归档-触发器
        /// </summary>
        Task SetFilingTableTriggersAsync(Guid filingTableId, List<FilingTableTrigger> filingTableTriggers);

        /// <summary>
        /// The cache has a quantity limit and a time span limit with its own TimeUnit, and
        /// clearCache is passed as a string.
        /// </summary>
        Task SetFilingTableCacheConfigAsync(Guid filingTableId, bool enableCache, int quantityLimit, int timeSpanLimit, TimeUnit timeSpanLimitUnit, string clearCache);

        Task SetFilingTableStorageConfigAsync(Guid filingTableId, bool enableClear, int retentionValue, TimeUnit retentionUnit, bool backupBeforeClear, string backupPath);

        Task<List<Guid>> DeleteFilingTableAsync(Guid filingTableId);

        Task<List<Guid>> DeleteFilingTableAsync(FilingTable filingTable);

        /// <summary>
        /// folderId defaults to null, so a replica can be requested without naming a target folder.
        /// </summary>
        Task<FilingTable> CreateReplicasAsync(Guid filingTableId, Guid? folderId = null);

        void FormulaExchange(List<FilingTableField> filingTableFields);

        void DeFormularExchange(List<FilingTableField> filingTableFields, bool removeBrackets);


        Task InitFilingTableDataPipelines();
        Task ReleaseFilingTableDataPipelines();

        /// <summary>
        /// InitFilingTableStruct and InitSeedFilingTableStruct are separate calls.
        /// </summary>
        Task InitFilingTableStruct();

        Task InitSeedFilingTableStruct();
    }
}
