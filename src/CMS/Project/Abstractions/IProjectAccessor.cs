using System.Threading.Tasks;

namespace CMS.Project.Abstractions;

/// <summary>
/// Gives the current project; the library's caller implements it.
/// </summary>
public interface IProjectAccessor
{
    Task<ProjectContext> GetProjectAsync(bool reload);
}

public class ProjectContext
{
    public ProjectInfo Info { get; set; }
}

public class ProjectInfo
{
    /// <summary>
    /// The project id; its data database is named after it with "_data" appended.
    /// </summary>
    public string Id { get; set; }
}
