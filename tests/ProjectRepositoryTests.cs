/*
 * Drives the DAL's project repository with Send and Ask messages. It checks what is stored, which
 * events reach the domain event handler, which exceptions reach the Errors inbox, and which ids
 * the correlation registry receives. NewProject builds a device whose POU part holds one program.
 * Created stores a new project without an event handler, so tests that check events afterwards
 * start with an empty Events inbox. Before any create, the queries throw to the asker and also
 * report to Errors.
 */
using FunctionalProgramming;
using ProjectTree.Application.Domain;
using ProjectTree.Application.Domain.Events;
using ProjectTree.Application.Domain.Project;
using static ProjectTree.Application.Messages.ProjectRepository;

namespace ProjectTree.DAL.Tests;

public class ProjectRepositoryTests
{
    private readonly Caller _caller = new();

    private Project NewProject()
    {
        // The program has one file and a plugin URN. The POU part around it has a null id and no
        // files.
        var program = new ProgramComponentSnapshot(Guid.NewGuid(), "program", _caller.Files("Main.st"), Caller.Content("urn:plugin:st"));
        return _caller.Project("project.json", pou: new PouComponentSnapshot(Guid.NewGuid(), null, _caller.Files(), Caller.Var(program)));
    }

    private Task Send(object message) => _caller.Dal.ProjectRepository.Send(message);

    private Task<T> Ask<T>(object message) => _caller.Dal.ProjectRepository.Ask<T>(message);

    /// <summary>
    /// CreateProject is sent without a handler here, so the events of the creation are not
    /// recorded.
    /// </summary>
    private async Task<Project> Created()
    {
        var project = NewProject();
        await Send(new CreateProject(project));
        return project;
    }

    [Fact]
    public async Task Creating_a_project_stores_it_sends_its_events_and_registers_its_component_ids()
    {
        var project = NewProject();
        // The event is recorded before the create. It is expected to come out first, followed by
        // ProjectStored with the project's id, its file name and "alpha" as Caller.Project sets it
        // up.
        project.RecordEvent("opened");

        await Send(new CreateProject(project, _caller.Handler));

        Assert.Equal(["opened", new ProjectStored(project.UniqueId, project.MetaData.FileName.Value, "alpha")], _caller.Events.Messages);
        Assert.Equal(project.UniqueId, (await Ask<Project>(new LoadSingleProject())).UniqueId);
        // The registry is expected to get exactly one Reinitialize call, with the project's
        // component ids in the same order.
        Assert.Equal(project.GetAllComponentUniqueIdentificators(), Assert.Single(_caller.Registry.Calls));
        // This project is expected to yield four distinct component ids.
        Assert.Equal(4, project.GetAllComponentUniqueIdentificators().Distinct().Count());
    }

    [Fact]
    public async Task An_update_is_stored_and_reported_when_it_succeeds()
    {
        var project = await Created();

        // The update callback changes the file name and records an event. Both the stored metadata
        // and the events are expected to show the change.
        await Send(new UpdateProject(p =>
        {
            p.MetaData = p.MetaData with { FileName = new FileName("/tmp/renamed.json") };
            p.RecordEvent("renamed");
        }, _caller.Handler));

        Assert.Equal("/tmp/renamed.json", (await Ask<MetaData>(new LoadMetaData())).FileName.Value);
        Assert.Equal(["renamed", new ProjectStored(project.UniqueId, "/tmp/renamed.json", "alpha")], _caller.Events.Messages);
        // The create made the first registry call and the successful update is expected to make a
        // second.
        Assert.Equal(2, _caller.Registry.Calls.Count);
        Assert.Empty(_caller.Errors.Messages);
    }

    [Fact]
    public async Task An_update_that_throws_leaves_the_stored_project_and_reports_the_failure()
    {
        var project = await Created();
        var failure = new ArgumentException("no");

        // The callback changes the metadata and then throws. The test expects the exception in
        // Errors, a ProjectStoringFailed event, the old file name still stored, and no new
        // registry call.
        await Send(new UpdateProject(p =>
        {
            p.MetaData = p.MetaData with { FileName = new FileName("/tmp/renamed.json") };
            throw failure;
        }, _caller.Handler));

        Assert.Equal([failure], _caller.Errors.Messages);
        Assert.Equal([new ProjectStoringFailed()], _caller.Events.Messages);
        Assert.Equal(project.MetaData.FileName, (await Ask<MetaData>(new LoadMetaData())).FileName);
        Assert.Single(_caller.Registry.Calls);
    }

    [Fact]
    public async Task Queries_answer_from_the_stored_project()
    {
        var project = await Created();

        Assert.Equal(project.MetaData.FileName.Value, await Ask<string>(new GetProjectFileName()));
        Assert.Equal(project.MetaData, await Ask<MetaData>(new LoadMetaData()));
        var loaded = await Ask<Project>(new LoadSingleProject());
        // The loaded project is expected to be a different object whose snapshot equals the stored
        // one.
        Assert.NotSame(project, loaded);
        Assert.Equal(project.CreateSnapshot(), loaded.CreateSnapshot());
    }

    [Fact]
    public async Task Queries_fail_before_any_project_is_created()
    {
        await Assert.ThrowsAsync<InvalidOperationException>(() => Ask<Project>(new LoadSingleProject()));
        await Assert.ThrowsAsync<InvalidOperationException>(() => Ask<MetaData>(new LoadMetaData()));
        await Assert.ThrowsAsync<InvalidOperationException>(() => Ask<string>(new GetProjectFileName()));

        Assert.Equal(3, _caller.Errors.Messages.OfType<InvalidOperationException>().Count());
    }

    [Fact]
    public async Task Serializing_and_reporting_hand_the_stored_snapshot_to_their_callbacks()
    {
        var project = await Created();
        var handed = new List<ProjectSnapshot>();

        // The callbacks run on Task.Run, and handed is read right after the sends. The test
        // therefore relies on each awaited Send finishing only after its callback's task.
        await Send(new SerializeProject(snapshot => Task.Run(() => handed.Add(snapshot))));
        await Send(new GenerateReportByProject(snapshot => Task.Run(() => handed.Add(snapshot))));

        Assert.Equal([project.CreateSnapshot(), project.CreateSnapshot()], handed);
    }

    [Fact]
    public async Task Serializing_and_reporting_without_a_project_fail()
    {
        var called = false;

        // With no project stored, neither callback is expected to run, and each message is
        // expected to report one InvalidOperationException.
        await Send(new SerializeProject(_ => Task.FromResult(called = true)));
        await Send(new GenerateReportByProject(_ => Task.FromResult(called = true)));

        Assert.False(called);
        Assert.Equal(2, _caller.Errors.Messages.OfType<InvalidOperationException>().Count());
    }

    [Fact]
    public async Task Resetting_clears_the_project_and_calls_OnExecuted()
    {
        await Created();
        var executed = false;

        // The serialize sent after the reset is expected to fail with the only error, which shows
        // that the reset cleared the project and ran its callback.
        await Send(new ResetRepository(_ => Task.FromResult(executed = true)));
        await Send(new SerializeProject(_ => Task.CompletedTask));

        Assert.True(executed);
        Assert.IsType<InvalidOperationException>(Assert.Single(_caller.Errors.Messages));
    }
}
