using System.Threading.Tasks;

namespace CMS.Unit.DataConfig.Abstractions
{
    /// <summary>
    /// 迁移黑名单
    /// </summary>
    public interface IMigrationBlacklistProvider
    {
        /// <summary>
        /// 获取黑名单 filingTableId
        /// </summary>
        Task<string[]> GetBlacklistIdsAsync();
    }
}
