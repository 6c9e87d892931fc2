/*
 * Holds the open project as at most one snapshot, which create and update replace whole and reset
 * clears. Commands and queries reach the handlers registered in the constructor. Queries rebuild a
 * Project from the snapshot or read its metadata, while the serialize and report commands get the
 * raw snapshot. Create and a successful update send the project's recorded events and a stored
 * event to the command's handler, and a failed update sends the exception to the error handler and
 * a failing event instead.
 */
using System.Linq;
using ProjectTree.Application.Domain;
using ProjectTree.Application.Domain.Events;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Messages;
using ProjectTree.Application.Messages.ProjectRepository;
using AgentModel;
using AgentModel.Contract;
using FunctionalProgramming;
using static FunctionalProgramming.Prelude;

namespace ProjectTree.DAL;

internal class ProjectRepository : AgentModel.RepositoryAgent<Application.Domain.Project.Project, Guid>
{
    private readonly IAgent<Exception> _errorHandler;
    /// <summary>
    /// Every write starts from Empty, so this list holds zero or one snapshot.
    /// </summary>
    private FList<ProjectSnapshot> _snapshots = FList<ProjectSnapshot>.Empty;

    public ProjectRepository(IAgent<Exception> errorHandler) : base(errorHandler, null)
    {
        _errorHandler = errorHandler;
        RegisterAskHandler<LoadSingleProject, Application.Domain.Project.Project>(HandleLoadSingleProject);
        RegisterAskHandler<GetProjectFileName, string>(Handle);
        RegisterAskHandler<LoadMetaData, MetaData>(Handle);
        RegisterHandler<GenerateReportByProject>(Handle);
        RegisterHandler<SerializeProject>(Handle);
        RegisterHandler<UpdateProject>(Handle);
        RegisterHandler<CreateProject>(Handle);
        RegisterHandler<ResetRepository>(Handle);
    }

    Task Handle(ResetRepository c)
    {
        return Task.CompletedTask
            .Then(() => _snapshots = FList<ProjectSnapshot>.Empty)
            .Then(() => c.OnExecuted(Unit.Default));
    }

    async Task Handle(CreateProject c)
    {
        _snapshots = FList<ProjectSnapshot>.Empty.Add(c.Project.CreateSnapshot());
        // Recording the event first lets SendAllRecordedEvents below include it; the first device
        // target id is taken as the project's target.
        c.Project.RecordEvent(new ProjectCreated(c.Project.UniqueId, c.Project.MetaData.FileName, c.Project.MetaData.DeviceTargetUIds.Head));
        if (c.Handler is not null)
        {
            await c.Handler.SendAllRecordedEvents(c.Project);
            await c.Handler.Send(new ProjectStored(c.Project.UniqueId, c.Project.MetaData.FileName, c.Project.MetaData.DeviceTargetUIds.Head));
        }
        await c.OnSuccess(Unit.Default);
    }
        
    Task Handle(UpdateProject c)
    {
        // The update runs on a fresh Project rebuilt from the head snapshot, so if c.Update
        // throws, the stored snapshot stays as it was.
        return Some(new Application.Domain.Project.Project(_snapshots.Head))
            .Tap(project => 
                Prelude.TryCatch(() => c.Update(project))
                    .Match(
                        _ => Task.CompletedTask
                                .Then(() => _snapshots = FList<ProjectSnapshot>.Empty.Add(project.CreateSnapshot()))
                                .Then(() => c.Handler
                                    .Tap(handler => project.RecordEvent(new ProjectStored(project.UniqueId, project.MetaData.FileName, project.MetaData.DeviceTargetUIds.Head)))
                                    .Tap(handler => handler.SendAllRecordedEvents(project)))
                                .Then(() => c.OnSuccess.AsOption().Tap(func => func(Unit.Default))),
                        async ex => await _errorHandler.Send(ex)
                            .Then(() => c.Handler
                                .Tap(handler => handler.Send(new ProjectStoringFailed())))
                            .Then(() => c.OnFailure())))
            .Ignore();
    }

    Task Handle(SerializeProject c)
    {
        // With no project created, or after a reset, the list is empty and the command throws
        // instead of serializing.
        if (!_snapshots.IsEmpty)
        {
            return c.Serialize(_snapshots.Head);
        }
        throw new InvalidOperationException();
    }

    Task Handle(GenerateReportByProject c)
    {
        if (!_snapshots.IsEmpty)
        {
            return c.Build(_snapshots.Head);
        }

        throw new InvalidOperationException();
    }

    MetaData Handle(LoadMetaData c)
    {
        // LINQ Single throws when the list is empty, so these queries fail until a project has
        // been created.
        return _snapshots.Single().MetaData;
    }

    string Handle(GetProjectFileName c)
    {
        return _snapshots.Single().MetaData.FileName.Value;
    }
        
    Application.Domain.Project.Project HandleLoadSingleProject(LoadSingleProject c)
    {
        return new Application.Domain.Project.Project(_snapshots.Single());
    }
}
