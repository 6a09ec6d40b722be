using CMS.Unit.DataConfig.Models;
using System;
using System.Collections.Generic;

namespace CMS.Unit.DataConfig.Abstractions
{
    /// <summary>
    /// 表列字段过滤
    /// </summary>
    public interface ITableColumnsFilter
    {
        /// <summary>
        /// 过滤归档表列
        /// </summary>
        List<FilingTableField> FilteredFillingTable(Guid filingTableId, List<FilingTableField> filingTableFields);

        /// <summary>
        /// 过滤聚合表列
        /// </summary>
        List<AggregateTableField> FilteredAggregateTable(Guid filingTableId, List<AggregateTableField> filingTableFields);

    }
}
