// Plays the caller's part: loads the sample device target, creates a project with one device and
// one program, saves it to the file named on the command line and opens that file again.
using System.IO.Compression;
using AgentModel.Contract;
using FunctionalProgramming;
using ProjectTree.Application.ApplicationLayer;
using ProjectTree.Application.Domain;
using ProjectTree.Application.Domain.DeviceTarget;
using ProjectTree.Application.Domain.DevicesTree.Custom;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Messages;
using ProjectTree.Application.Messages.Loading;
using ProjectTree.Application.Messages.ProjectSerializer;
using ProjectTree.DAL;
using TargetParser;
using UniformResourceName;
using static ProjectTree.Application.Messages.ProjectRepository;

// Exactly one argument, the project file path, is expected; otherwise the usage is printed and the
// exit code is 1.
if (args.Length != 1)
{
    Console.WriteLine("usage: dotnet run --project example -- <project file>");
    return 1;
}

// The path is made absolute so that the folder derived from it, and therefore every file name
// built by Files, is absolute too.
var projectFile = Path.GetFullPath(args[0]);
// The DAL gets printers for errors and logs, the target parser, and a registry that only prints
// how many ids it receives.
var dal = new DataAccessLayer(new Printer("error"), new Printer("log"), new ComponentParser(), new Registry());
// Domain events are routed to a printer labelled "event".
var events = new DomainEventHandler(new Printer("event"));

// Pack the sample target into an archive and load it.
var archive = Path.Combine(Directory.CreateTempSubdirectory().FullName, "SampleTarget.zip");
// The SampleTarget folder beside the program is zipped into a fresh temporary folder, and the
// archive's path is what the target serializer is sent.
ZipFile.CreateFromDirectory(Path.Combine(AppContext.BaseDirectory, "SampleTarget"), archive);
// In the agent model used here, a failing handler sends its exception to the error printer and
// Send still completes, so the program carries on even if loading fails.
await dal.TargetSerializer.Send(new DeserializeDeviceTargetsFromPath([archive], events));

// A project with one device and one program, saved and opened again.
var folder = Path.GetDirectoryName(projectFile)!;
// Each name is taken relative to the project's folder. With the project at /work/demo.proj,
// "Programs/Main.st" becomes /work/Programs/Main.st; Files() with no names gives an empty list.
ComponentFileNames Files(params string[] names) =>
    new(names.Select(name => new FileName(Path.Combine(folder, name))).ToFList());
// A leaf program component whose target component id is "program".
var program = new ProgramComponentSnapshot(Guid.NewGuid(), "program", Files("Programs/Main.st"),
    new ComponentContent(new Urn("urn:plugin:st-editor"), "Main"));
// The device has no communications and no task manager (Prelude.None converts to none). Its POU
// component connects the one program through a var port, and its connection settings use the
// shared plugin URN. The tree's ids are device, POU, program and connection settings, four in all.
var device = new DeviceComponentSnapshot(Guid.NewGuid(), "plc", Files("Device/plc.json"),
    new ComponentContent(new Urn("urn:plugin:device"), "Standard"), Prelude.None, Prelude.None,
    new PouComponentSnapshot(Guid.NewGuid(), null, Files(),
        new ProjectComponentPortSnapshot(new VarPortSnapshot<NewProjectComponent, NewProjectComponentSnapshot>(
            FList.CreateRange<NewProjectComponentSnapshot>(program)))),
    new ConnectionSettingsComponentSnapshot(Guid.NewGuid(), null, Files("Device/connection.json"),
        new ComponentContent(ConnectionSettingsComponent.PluginUrn, "Connection")));
// The metadata lists one target id and one version, and the same target id is the only root
// component id.
var project = new Project(new ProjectSnapshot(Guid.NewGuid(),
    new MetaData(new FileName(projectFile), FList.CreateRange("demo-plc"), FList.CreateRange("1.0.0")),
    device, FList.CreateRange("demo-plc")));

// The events handler is passed along with the project.
await dal.ProjectRepository.Send(new CreateProject(project, events));
// The repository is given a function that receives the project snapshot and forwards it to the
// serializer, together with a callback that prints the saved path.
await dal.ProjectRepository.Send(new SerializeProject(snapshot => dal.ProjectSerializer.Send(
    new Serialize(snapshot, () => Task.Run(() => Console.WriteLine($"saved: {projectFile}"))))));
// The file is read back with a fresh header, and the DeserializeResult goes to the printer
// labelled "opened".
await dal.ProjectSerializer.Send(new Deserialize(projectFile, new Printer("opened"), Guid.NewGuid()));
// Exit code 0 on reaching the end.
return 0;

/// <summary>Prints each message it is sent, in a readable form.</summary>
internal sealed class Printer(string label) : IAgent<object>
{
    /// <summary>
    /// The message is printed synchronously and a completed task is returned, so a sender awaiting
    /// it never waits.
    /// </summary>
    public Task Send(object message)
    {
        Console.WriteLine($"{label}: {Describe(message)}");
        return Task.CompletedTask;
    }

    /// <summary>
    /// The text depends on the message type. A repository-initialized message expands each target
    /// snapshot, a target snapshot is summarised field by field, and a deserialize result is
    /// summarised device by device. Anything else falls back to ToString. VisualConnector is
    /// spelled out because a record's ToString would show its ConnectorIds collection only as a
    /// type name.
    /// </summary>
    private static string Describe(object message) => message switch
    {
        DeviceTargetRepositoryInitialized loaded => string.Join("", loaded.DeviceTargets.Select(Describe)),
        DeviceTargetSnapshot target =>
            $"target {target.Metadata.TargetUniqueId} '{target.Metadata.DisplayName}' by {target.Metadata.Producer} {target.Metadata.Version}" +
            $"\n  components: {string.Join(", ", target.Components.Select(c => $"{c.Id} ({c.Connectors.Count} connectors)"))}" +
            $"\n  groups: {string.Join(", ", target.Groups.Select(g => $"{g.Name} [{string.Join(", ", g.ComponentIds)}]"))}" +
            $"\n  visual connectors: {string.Join(", ", target.VisualConnectors.Select(v => v is VisualConnector g
                ? $"VisualConnector {{ {g.GroupUniqueId}: {string.Join(", ", g.ConnectorIds)} }}" : v.ToString()))}" +
            $"\n  modifications: {string.Join(", ", target.Modifications.Select(m => $"{m.Name}: {m.Description}"))}" +
            $"\n  full load: {string.Join(", ", target.ProjectWritingFileNames.GetFileNames())}; hot reload: {target.HotReloadFileName.FileName.Value}",
        DeserializeResult result =>
            $"project {result.ProjectUniqueId} from {result.FileName}" + string.Join("", result.Devices.Select(d =>
                $"\n  device {d.DeviceComponent.EditorPluginName} of target {d.TargetUniqueId} {d.TargetVersion}, modification {d.ModificationName}, files [{string.Join(", ", d.DeviceComponent.FileNames)}]" +
                $"\n  programs: {string.Join(", ", d.Programs.Select(p => $"{p.Component.TargetComponentId} ({p.Type}) [{string.Join(", ", p.Component.FileNames)}]"))}" +
                $"\n  connection settings: {d.ConnectionSettings.EditorPluginName} [{string.Join(", ", d.ConnectionSettings.FileNames)}]")),
        _ => message.ToString() ?? ""
    };
}

/// <summary>Keeps the ids of the open project's components.</summary>
internal sealed class Registry : ICorrelationIdRegistry
{
    /// <summary>
    /// Only the count is printed, and Count() enumerates the ids once.
    /// </summary>
    public void Reinitialize(IEnumerable<Guid> ids) => Console.WriteLine($"registry: {ids.Count()} component ids");
}
