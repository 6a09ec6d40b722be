/*
 * Contract for aggregate tables, each created against a relative table given by id and NodeType.
 * An aggregate table carries fields, filters, triggers and storage retention settings. It extends
 * IDataTableServiceBase, so the same row insert, update, delete and query calls work on an
 * aggregate table id. Fields, filters and triggers are replaced through Set methods that take a
 * whole list. The formula exchange methods work on the field list passed in and return nothing.
 */
using CMS.Framework.DataPipline.Models;
using CMS.Unit.DataConfig.Models;
using CMS.Unit.DataConfig.Models.Enums;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CMS.Unit.DataConfig.Abstractions
{
    public interface IAggregateTableService : IDataTableServiceBase
    {
        Task<AggregateTable> GetAggregateTableAsync(Guid id);

        /// <summary>
        /// Both filters default to null, so the signature allows listing without a folder or
        /// relative table.
        /// </summary>
        Task<List<AggregateTable>> GetAggregateTablesAsync(Guid? folderId = null, Guid? relativeTableId = null);

        /// <summary>
        /// The optional settings delegate receives the AggregateTable being added and defaults to
        /// null.
        /// </summary>
        Task<AggregateTable> AddAggregateTableAsync(Guid folderId, Guid relativeTableId, NodeType relativeType, string name, int sort, Action<AggregateTable> settings = null);

        Task<bool> SwitchAsync(Guid aggregateTableId);

        Task CleanupAsync(Guid aggregateTableId);

        Task UpdateAggregateTableAsync(AggregateTable aggregateTable);

        Task<AggregateTable> RenameAggregateTableAsync(Guid aggregateTableId, string name);

        Task<AggregateTable> EditAggregateTableAsync(Guid aggregateTableId, string name);

        Task<List<AggregateTableField>> GetAggregateTableFieldsAsync(Guid aggregateTableId, bool queryHeader);

        Task<List<AggregateTableField>> GetAggregateTableFieldsAsync(string[] aggregateFieldIds);

        Task<AggregateTableField> GetAggregateTableFieldAsync(string id);

        Task<List<AggregateTableFilter>> GetAggregateTableFilterAsync(Guid aggregateTableId);

        Task<List<AggregateTableTrigger>> GetAggregateTableTriggersAsync(Guid aggregateTableId);

        Task SetAggregateTableTriggersAsync(Guid aggregateTableId, List<AggregateTableTrigger> aggregateTableTriggers);

        Task SetAggregateTableFieldsAsync(Guid aggregateTableId, List<AggregateTableField> aggregateTableFields);

        Task SetAggregateTableFilterAsync(Guid aggregateTableId, List<AggregateTableFilter> aggregateTableFilters);

        /// <summary>
        /// Retention is a value paired with its own TimeUnit, and the backup path goes with the
        /// backup flag.
        /// </summary>
        Task SetAggregateTableStorageConfigAsync(Guid aggregateTableId, bool enableClear, int retentionValue, TimeUnit retentionUnit, bool backupBeforeClear, string backupPath);

        Task<List<Guid>> DeleteAggregateTableAsync(Guid aggregateTableId);

        /// <summary>
        /// This overload takes an already loaded table instead of an id, and both overloads return
        /// a list of Guids.
        /// </summary>
        Task<List<Guid>> DeleteAggregateTableAsync(AggregateTable aggregateTable);

        Task<bool> ExistRelativeFieldsAsync(string[] fieldIds);

        Task<AggregateTable> CreateReplicasAsync(Guid aggregateTableId, Guid? folderId = null);

        void FormulaExchange(List<AggregateTableField> aggregateTableFields);

        /// <summary>
        /// Unlike FormulaExchange, this takes a removeBrackets flag.
        /// </summary>
        void DeFormularExchange(List<AggregateTableField> aggregateTableFields, bool removeBrackets);

        Task<int> SyncTableDataAsync(Guid aggregateTableId);

        /// <summary>
        /// Init and Release form a pair for the aggregate tables' data pipelines.
        /// </summary>
        Task InitAggregateTableDataPipelines();
        Task ReleaseAggregateTableDataPipelines();

        Task InitAggregateTableStruct();
    }
}
