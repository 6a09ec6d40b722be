/*
 * Contract for a folder tree. It lists folders and a folder's children, makes replicas, sorts a
 * node of any NodeType under an optional parent, and renames and adds folders. Deleting a folder
 * returns a list of Guids.
 */
using CMS.Unit.DataConfig.Models;
using CMS.Unit.DataConfig.Models.Enums;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CMS.Unit.DataConfig.Abstractions
{
    public interface IFolderService
    {
        Task<IEnumerable<Folder>> GetFoldersAsync();
        Task<List<Folder>> GetFolderChildrenAsync(Guid id);
        Task<Folder> CreateReplicasAsync(Guid folderId);

        Task Sort(NodeType nodeType, Guid id, int sort, Guid? parentId = null);

        Task<List<Guid>> DeleteFolderAsync(Guid id);

        Task<Folder> RenameFolderAsync(Guid id, string name);

        Task<Folder> AddFolderAsync(Guid parentId, string name, int sort, Action<Folder> settings = null);
    }
}
