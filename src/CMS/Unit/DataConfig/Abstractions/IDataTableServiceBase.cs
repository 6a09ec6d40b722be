/*
 * Row-level data calls shared by the filing and aggregate table services, each addressed by a
 * table id. Conditions are tuples of column, operator and value. Inserts take one column list and
 * a list of value rows. Update values are keyed by column, and the insert, update and delete calls
 * return an int.
 */
using CMS.Unit.DataConfig.Models;
using CMS.Unit.DataConfig.Models.Enums;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CMS.Unit.DataConfig.Abstractions
{
    public interface IDataTableServiceBase
    {
        Task<int> DataInsertAsync(Guid tableId, List<string> columns, List<List<object>> dataList);

        Task<int> DataUpdateAsync(Guid tableId, List<(string Column, string Operator, object Value)> conditions, IDictionary<string, object> dataList);

        Task<int> DataDeleteAsync(Guid tableId, List<(string Column, string Operator, object Value)> conditions);

        Task<IEnumerable<IDictionary<string, object>>> DataQueryAsync(Guid tableId, List<(string Column, string Operator, object Value)> conditions);
    }
}
