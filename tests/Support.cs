/*
 * Test doubles and a builder for the DAL tests. Inbox records every message an agent is sent, and
 * Registry records the ids of each Reinitialize call. Caller joins a DataAccessLayer to these
 * doubles, wraps the Events inbox in a DomainEventHandler, and builds projects whose files all sit
 * in its own temporary folder.
 */
using System.Collections.Concurrent;
using AgentModel.Contract;
using FunctionalProgramming;
using ProjectTree.Application.ApplicationLayer;
using ProjectTree.Application.Domain;
using ProjectTree.Application.Domain.DevicesTree.Custom;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Messages;
using TargetParser;
using UniformResourceName;

namespace ProjectTree.DAL.Tests;

/// <summary>Collects every message it is sent.</summary>
internal sealed class Inbox : IAgent<object>
{
    /// <summary>
    /// A concurrent queue lets messages arrive from any thread. Messages returns a copy in arrival
    /// order.
    /// </summary>
    private readonly ConcurrentQueue<object> _messages = new();

    public object[] Messages => _messages.ToArray();

    public Task Send(object message)
    {
        _messages.Enqueue(message);
        return Task.CompletedTask;
    }
}

internal sealed class Registry : ICorrelationIdRegistry
{
    public ConcurrentQueue<Guid[]> Calls { get; } = new();

    /// <summary>
    /// The ids are copied when the call is made, so each entry keeps what that call passed.
    /// </summary>
    public void Reinitialize(IEnumerable<Guid> ids) => Calls.Enqueue(ids.ToArray());
}

/// <summary>The DAL as the program joins it, with what a caller hands in.</summary>
internal sealed class Caller
{
    public Inbox Errors { get; } = new();
    public Inbox Events { get; } = new();
    public Registry Registry { get; } = new();
    public DataAccessLayer Dal { get; }
    public DomainEventHandler Handler { get; }
    /// <summary>
    /// Each Caller creates a new folder under the system temp directory, so tests do not share
    /// files.
    /// </summary>
    public string Folder { get; } = Directory.CreateTempSubdirectory("dal-tests").FullName;

    public Caller()
    {
        // Errors receives the exceptions the DAL reports, and Registry receives the component ids
        // the project repository registers.
        Dal = new DataAccessLayer(Errors, new Inbox(), new ComponentParser(), Registry);
        Handler = new DomainEventHandler(Events);
    }

    /// <summary>
    /// Every name is joined to Folder, so all component files sit under this caller's folder.
    /// </summary>
    public ComponentFileNames Files(params string[] names) =>
        new(names.Select(name => new FileName(Path.Combine(Folder, name))).ToFList());

    public static ComponentContent Content(string urn, string displayName = "") => new(new Urn(urn), displayName);

    public static ProjectComponentPortSnapshot Var(params NewProjectComponentSnapshot[] components) =>
        new(new VarPortSnapshot<NewProjectComponent, NewProjectComponentSnapshot>(FList.CreateRange(components)));

    public static ProjectComponentPortSnapshot Slot(NewProjectComponentSnapshot? component) =>
        new(new SlotPortSnapshot<NewProjectComponent, NewProjectComponentSnapshot>(component));

    /// <summary>
    /// The serializer test expects this file back as "../Device/connection.json" under the plugin
    /// URN given here.
    /// </summary>
    public ConnectionSettingsComponentSnapshot ConnectionSettings() =>
        new(Guid.NewGuid(), null, Files("Device/connection.json"), Content(ConnectionSettingsComponent.PluginUrn.ToString()));

    /// <summary>A project in this caller's folder whose device holds the given parts.</summary>
    public Project Project(string fileName, Option<CommunicationsComponentSnapshot> communications = default,
        Option<TaskManagerComponentSnapshot> taskManager = default, Option<PouComponentSnapshot> pou = default) =>
        new(new ProjectSnapshot(Guid.NewGuid(),
            new MetaData(new FileName(Path.Combine(Folder, fileName)), FList.CreateRange("alpha"), FList.CreateRange("2.0")),
            new DeviceComponentSnapshot(Guid.NewGuid(), "plc", Files("Device/plc.json"),
                Content("urn:plugin:device", "Standard"), communications, taskManager, pou, ConnectionSettings()),
            FList.CreateRange("alpha")));
}
