/*
 * Messages the project repository agent takes, nested in one static class so callers can import
 * them with a using static directive. Creating and updating may pass a handler for recorded
 * events, and the serialize and report messages carry a function that is given the project
 * snapshot.
 */
using FunctionalProgramming;
using ProjectTree.Application.Domain;

namespace ProjectTree.Application.Messages;

/// <summary>The messages of the project repository.</summary>
public static class ProjectRepository
{
    public sealed record CreateProject(Domain.Project.Project Project, DomainEventHandler? Handler = null);

    /// <summary>
    /// The update acts on the Project itself, which can replace its metadata and record events.
    /// </summary>
    public sealed record UpdateProject(Action<Domain.Project.Project> Update, DomainEventHandler? Handler = null);

    public sealed record SerializeProject(Func<ProjectSnapshot, Task> Serialize);

    public sealed record GenerateReportByProject(Func<ProjectSnapshot, Task> Build);

    public sealed record LoadSingleProject;

    public sealed record LoadMetaData;

    public sealed record GetProjectFileName;

    /// <summary>
    /// The callback takes Unit because it has no value to receive.
    /// </summary>
    public sealed record ResetRepository(Func<Unit, Task> OnExecuted);
}
