/*
 * Keeps the current project as a list of snapshots that each store command replaces with a single
 * new snapshot, and answers the load, file name and metadata queries from that snapshot. Creating
 * a project, or updating it successfully, reinitializes the correlation id registry with the
 * project's component identifiers and then pushes the recorded events to the command's handler.
 * Serialization and report building receive the head snapshot and throw InvalidOperationException
 * when nothing is stored.
 */
using ProjectTree.Application.Messages;
using ProjectTree.Application.Domain;
using ProjectTree.Application.Domain.Events;
using ProjectTree.Application.ApplicationLayer;
using ProjectTree.Application.Domain.Project;
using static ProjectTree.Application.Messages.ProjectRepository;
using static FunctionalProgramming.Prelude;
using AgentModel;
using AgentModel.Contract;
using FunctionalProgramming;
using ProjectSnapshotList = FunctionalProgramming.FList<ProjectTree.Application.Domain.ProjectSnapshot>;

namespace ProjectTree.DAL;

internal class ProjectRepository : RepositoryAgent<Project, Guid>
{
    private readonly IAgent<Exception> _errorHandler;
    private readonly ICorrelationIdRegistry _correlationIdRegistry;

    /// <summary>
    /// Empty until CreateProject runs and emptied again by ResetRepository; create and update
    /// replace it with a one-element list rather than appending, so the queries that call Single()
    /// read the latest stored state.
    /// </summary>
    private ProjectSnapshotList _snapshots = FList.Empty;

    public ProjectRepository(IAgent<Exception> errorHandler, ICorrelationIdRegistry correlationIdRegistry) : base(errorHandler)
    {
        _errorHandler = errorHandler;
        _correlationIdRegistry = correlationIdRegistry;
        // Queries are registered with their result type, matching the handlers below that return
        // Project, string and MetaData.
        RegisterAskHandler<LoadSingleProject, Project>(HandleLoadSingleProject);
        RegisterAskHandler<GetProjectFileName, string>(Handle);
        RegisterAskHandler<LoadMetaData, MetaData>(Handle);
        RegisterHandler<GenerateReportByProject>(Handle);
        RegisterHandler<SerializeProject>(Handle);
        RegisterHandler<UpdateProject>(Handle);
        RegisterHandler<CreateProject>(Handle);
        RegisterHandler<ResetRepository>(Handle);
    }

    /// <summary>
    /// Clears the stored project, so later commands fail as with no project.
    /// </summary>
    private Task Handle(ResetRepository c)
    {
        _snapshots = FList.Empty;
        return c.OnExecuted(Unit.Default);
    }

    private void Handle(CreateProject c)
    {
        // Any earlier snapshot is dropped, and the registry is reset from this project before the
        // handler receives any events.
        _snapshots = FListExtensions.Add<ProjectSnapshot>(FList.Empty, c.Project.CreateSnapshot());
        ReinitializeCorrelationIdRegistry(c.Project);

        // Handler is optional; with none, the project is still stored, but no events and no
        // ProjectStored notice are sent.
        c.Handler?.SendAllRecordedEvents(c.Project);
        c.Handler?.Send(new ProjectStored(c.Project.UniqueId, c.Project.MetaData.FileName.Value, c.Project.MetaData.DeviceTargetUIds.Head));
    }

    private Task Handle(UpdateProject c)
    {
        // Works on a Project rebuilt from the stored snapshot, and the snapshot is replaced only
        // in the success branch, so an Update that throws leaves the stored state as it was and
        // yields ProjectStoringFailed instead.
        return Some(new Project(_snapshots.Single())).Tap(project =>
            TryCatch(() => c.Update(project)).Match(
                unit => Some(Unit.Default)
                    .Tap(_ => _snapshots = FListExtensions.Add<ProjectSnapshot>(FList.Empty, project.CreateSnapshot()))
                    .Tap(_ => ReinitializeCorrelationIdRegistry(project))
                    .Map(_ => c.Handler)
                    .Tap(_ => project.RecordEvent(new ProjectStored(project.UniqueId, project.MetaData.FileName.Value, project.MetaData.DeviceTargetUIds.Head)))
                    .Tap(handler => handler.SendAllRecordedEvents(project)),
                ex => Some(Unit.Default)
                    .Tap(_ => _errorHandler.Send(ex))
                    .Map(_ => c.Handler)
                    .Tap(handler => handler.Send(new ProjectStoringFailed()))))
            .Ignore();
    }

    private Task Handle(SerializeProject c)
    {
        // The head is the only snapshot, since every store replaces the whole list.
        return _snapshots.IsEmpty
            ? throw new InvalidOperationException()
            : c.Serialize(_snapshots.Head);
    }

    private Task Handle(GenerateReportByProject c)
    {
        return _snapshots.IsEmpty
            ? throw new InvalidOperationException()
            : c.Build(_snapshots.Head);
    }

    private MetaData Handle(LoadMetaData c)
    {
        return _snapshots.Single().MetaData;
    }

    private string Handle(GetProjectFileName c)
    {
        return _snapshots.Single().MetaData.FileName.Value;
    }

    private Project HandleLoadSingleProject(LoadSingleProject c)
    {
        return new Project(_snapshots.Single());
    }

    private void ReinitializeCorrelationIdRegistry(Project project)
    {
        Some(project.GetAllComponentUniqueIdentificators()).Tap(
            ids => {
                _correlationIdRegistry.Reinitialize(ids);
            });
    }
}
