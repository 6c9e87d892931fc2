/*
 * Round-trips projects through the repository and the serializer. Save stores a project and has
 * the repository hand its snapshot to a Serialize message. Open sends Deserialize with the
 * _results inbox as the reply target and expects exactly one DeserializeResult. Describe flattens
 * a component tree to text so a whole tree can be compared in one assertion. File names in results
 * are expected relative to the project file's folder, which is why they start with "../".
 */
using System.Text.Json;
using FunctionalProgramming;
using ProjectTree.Application.BoundaryObjects;
using ProjectTree.Application.Domain;
using ProjectTree.Application.Domain.Project;
using ProjectTree.Application.Messages.ProjectSerializer;
using static ProjectTree.Application.Messages.ProjectRepository;

namespace ProjectTree.DAL.Tests;

public class ProjectSerializerTests
{
    private readonly Caller _caller = new();
    /// <summary>
    /// Replies go here, apart from the Errors inbox, so that a failed open can be told from one
    /// that answered.
    /// </summary>
    private readonly Inbox _results = new();

    /// <summary>
    /// Renders a component as id:plugin(files)[children], with the children described the same way.
    /// For example, the tcp leaf gives "tcp:urn:plugin:tcp(../Parts/tcp.json)[]", and a null id
    /// leaves nothing before the colon.
    /// </summary>
    private static string Describe(DeserializedProjectComponentData c) =>
        $"{c.TargetComponentId}:{c.EditorPluginName}({string.Join(",", c.FileNames)})[{string.Join(" ", c.Children.Select(Describe))}]";

    /// <summary>
    /// onSerialized goes into the Serialize message, and the saving test uses it to read the file
    /// at that moment.
    /// </summary>
    private async Task Save(Project project, Func<Task>? onSerialized = null)
    {
        await _caller.Dal.ProjectRepository.Send(new CreateProject(project));
        // The serializer is sent to from inside the repository's callback, so it writes the
        // snapshot the repository stored.
        await _caller.Dal.ProjectRepository.Send(new SerializeProject(snapshot =>
            _caller.Dal.ProjectSerializer.Send(new Serialize(snapshot, onSerialized))));
    }

    private async Task<DeserializeResult> Open(string fileName, Guid header)
    {
        await _caller.Dal.ProjectSerializer.Send(new Deserialize(fileName, _results, header));
        return Assert.IsType<DeserializeResult>(Assert.Single(_results.Messages));
    }

    [Fact]
    public async Task A_saved_project_opens_again_part_by_part()
    {
        // Makes a leaf of the given kind with the file Parts/<id>.json and the plugin URN
        // urn:plugin:<id>.
        NewProjectComponentSnapshot Leaf(Func<Guid, string, ComponentFileNames, ComponentContent, NewProjectComponentSnapshot> kind, string id) =>
            kind(Guid.NewGuid(), id, _caller.Files($"Parts/{id}.json"), Caller.Content($"urn:plugin:{id}"));
        // The slave holds tcp and uart in a var port, and the master holds remote in a slot.
        var modbusSlave = new ModbusSlaveComponentSnapshot(Guid.NewGuid(), "slave", _caller.Files("Comm/slave.json"),
            Caller.Content("urn:plugin:slave"), Caller.Var(Leaf((u, i, f, c) => new TcpServerInterfaceSnapshot(u, i, f, c), "tcp"),
                Leaf((u, i, f, c) => new UartInterfaceSnapshot(u, i, f, c), "uart")));
        var modbusMaster = new ModbusMasterComponentSnapshot(Guid.NewGuid(), "master", _caller.Files("Comm/master.json"),
            Caller.Content("urn:plugin:master"), Caller.Slot(Leaf((u, i, f, c) => new ModbusSlaveDeviceComponentSnapshot(u, i, f, c), "remote")));
        // The same task snapshot is placed under communications, the task manager and the POUs.
        // The expected result lists it only under the task manager, and the master not there, so
        // each section is expected to keep only its own kinds.
        var task = Leaf((u, i, f, c) => new TaskComponentSnapshot(u, i, f, c), "task");
        var project = _caller.Project("Saved Projects/demo.json",
            new CommunicationsComponentSnapshot(Guid.NewGuid(), "comm", _caller.Files(), Caller.Var(modbusSlave, task, modbusMaster)),
            new TaskManagerComponentSnapshot(Guid.NewGuid(), "tasks", _caller.Files("Tasks/manager.json", "Tasks/plan.txt"),
                Caller.Content("urn:plugin:tasks"), Caller.Var(task, modbusMaster)),
            new PouComponentSnapshot(Guid.NewGuid(), "pous", _caller.Files(), Caller.Var(
                Leaf((u, i, f, c) => new ProgramComponentSnapshot(u, i, f, c), "main"), task,
                Leaf((u, i, f, c) => new FunctionComponentSnapshot(u, i, f, c), "add"),
                Leaf((u, i, f, c) => new FunctionBlockComponentSnapshot(u, i, f, c), "timer"))));
        var header = Guid.NewGuid();

        await Save(project);
        var result = await Open(project.MetaData.FileName.Value, header);

        Assert.Empty(_caller.Errors.Messages);
        // The header is expected to be echoed back, along with the project's id and file name.
        Assert.Equal((header, project.UniqueId, project.MetaData.FileName.Value), (result.Header, result.ProjectUniqueId, result.FileName));
        var device = Assert.Single(result.Devices);
        // "alpha" and "2.0" come from the metadata built by Caller.Project, and "Standard" from
        // the display name of the device's content.
        Assert.Equal(("alpha", "2.0", "Standard"), (device.TargetUniqueId, device.TargetVersion, device.ModificationName));
        // The device component and the task manager below are expected without a target component
        // id, although their snapshots have the ids "plc" and "tasks".
        Assert.Equal(":urn:plugin:device(../Device/plc.json)[]", Describe(device.DeviceComponent));
        Assert.Equal([
            "slave:urn:plugin:slave(../Comm/slave.json)[tcp:urn:plugin:tcp(../Parts/tcp.json)[] uart:urn:plugin:uart(../Parts/uart.json)[]]",
            "master:urn:plugin:master(../Comm/master.json)[remote:urn:plugin:remote(../Parts/remote.json)[]]"
        ], device.CommunicationsComponents.Select(Describe));
        // The task manager's two files are expected in the order they were given.
        Assert.Equal(":urn:plugin:tasks(../Tasks/manager.json,../Tasks/plan.txt)[task:urn:plugin:task(../Parts/task.json)[]]",
            Describe(device.TaskManagerComponent!));
        // Each program is expected with the PouType that matches its snapshot kind.
        Assert.Equal([
            "main:urn:plugin:main(../Parts/main.json)[] Program", "add:urn:plugin:add(../Parts/add.json)[] Function",
            "timer:urn:plugin:timer(../Parts/timer.json)[] FunctionBlock"
        ], device.Programs.Select(p => $"{Describe(p.Component)} {p.Type}"));
        Assert.Equal(":urn:plugin:connection-settings(../Device/connection.json)[]", Describe(device.ConnectionSettings));
    }

    [Fact]
    public async Task Saving_creates_the_folder_replaces_the_file_and_reports_only_a_complete_file()
    {
        // The "New Folder" subfolder does not exist yet, so the save has to create it.
        var project = _caller.Project("New Folder/demo.json");
        var fileName = project.MetaData.FileName.Value;
        string? seen = null;

        // The file is read inside onSerialized, so seen shows what the file holds at the moment
        // completion is reported.
        await Save(project, async () => seen = await File.ReadAllTextAsync(fileName));
        // A file far longer than the project's JSON is written in its place. The second save must
        // replace it whole, otherwise leftover text would make the comparison below fail.
        File.WriteAllText(fileName, new string(' ', 100_000) + "{}");
        await Save(project);

        Assert.Equal(seen, File.ReadAllText(fileName));
        // The saved JSON is expected to be indented by two spaces with "\n" line breaks.
        Assert.Contains("\n  \"Devices\": [\n", seen);
        using var document = JsonDocument.Parse(seen!);
        Assert.Equal(project.UniqueId, document.RootElement.GetProperty("ProjectUniqueId").GetGuid());
    }

    [Fact]
    public async Task A_file_without_id_or_connection_settings_opens_with_a_new_id_and_the_default_settings()
    {
        var fileName = Path.Combine(_caller.Folder, "old.json");
        // The file has no ProjectUniqueId, no ConnectionSettings and no task manager entry.
        File.WriteAllText(fileName, """
            { "Devices": [ { "TargetUniqueId": "alpha", "Component": { "FileNames": ["plc.json"], "EditorPluginName": "urn:plugin:device" },
                             "Programs": [ { "Type": "Function", "TargetComponentId": "add", "FileNames": [] } ], "Communications": [] } ] }
            """);

        // The header Guid.Empty is passed, and the result is still expected to get a newly made
        // project id.
        var result = await Open(fileName, Guid.Empty);

        Assert.NotEqual(Guid.Empty, result.ProjectUniqueId);
        var device = Assert.Single(result.Devices);
        // Missing connection settings are expected to open as the connection-settings plugin with
        // no files.
        Assert.Equal(":urn:plugin:connection-settings()[]", Describe(device.ConnectionSettings));
        Assert.Null(device.TaskManagerComponent);
        Assert.Equal(PouType.Function, Assert.Single(device.Programs).Type);
    }

    [Fact]
    public async Task Opening_a_missing_file_goes_to_the_error_handler()
    {
        // Opening a file that does not exist is expected to send a FileNotFoundException to Errors
        // and no reply to _results.
        await _caller.Dal.ProjectSerializer.Send(new Deserialize(Path.Combine(_caller.Folder, "none.json"), _results, Guid.Empty));

        Assert.IsType<FileNotFoundException>(Assert.Single(_caller.Errors.Messages));
        Assert.Empty(_results.Messages);
    }
}
