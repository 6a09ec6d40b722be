/*
 * Contract with one parameterless asynchronous restore operation.
 */
using CMS.Unit.DataConfig.Models;
using System.Threading.Tasks;

namespace CMS.Unit.DataConfig.Abstractions
{
    public interface IDataTableRestorer
    {
        Task RestoreAsync();
    }
}
