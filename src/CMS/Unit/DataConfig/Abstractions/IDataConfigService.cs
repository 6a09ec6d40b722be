/*
 * Contract for reordering the children under a parent id, optionally excluding one child or giving
 * an inserted number, plus three string checks that each return a bool.
 */
using CMS.Unit.DataConfig.Models;
using CMS.Unit.DataConfig.Models.Enums;
using System;
using System.Threading.Tasks;

namespace CMS.Unit.DataConfig.Abstractions
{
    public interface IDataConfigService
    {
        Task ReorderAsync(Guid parentId, Guid? exceptChildId = null, int? insertedNum = null);

        bool MatchedSpecialCharacters(string str);

        bool MatchedNumberHead(string str);

        bool MatchedFunction(string str);
    }
}
