/*
 * Builds zip archives of device-target JSON in the caller's temp folder and passes their paths to
 * the DAL's target serializer. It then checks the one DeviceTargetRepositoryInitialized event the
 * serializer sends and the answers the device target repository gives to lookups. Archive writes
 * one entry per name-to-text pair, Load sends the paths with the caller's domain event handler,
 * and Target and Component ask the repository and get an Option. xUnit builds a new instance for
 * each test, so every test gets a fresh Caller, fresh inboxes and its own folder, and calls Load
 * only once.
 */
using System.IO.Compression;
using System.Text.Json;
using FunctionalProgramming;
using ProjectTree.Application.Domain;
using ProjectTree.Application.Domain.DeviceTarget;
using ProjectTree.Application.Messages;
using ProjectTree.Application.Messages.DeviceTargetRepository;
using ProjectTree.Application.Messages.Loading;

namespace ProjectTree.DAL.Tests;

public class DeviceTargetTests
{
    /// <summary>
    /// Holds the DAL under test, the inboxes that record its errors and events, and the folder the
    /// archives are written to.
    /// </summary>
    private readonly Caller _caller = new();

    /// <summary>
    /// The connector types differ in case ("fix", "VAR", "slot", "Slot", "var"). allow_empty is a
    /// JSON boolean and max_count a JSON number, so the parser hands them over as the texts "true"
    /// and "8". The first test still expects typed connectors and CountCalculationStrategy(8).
    /// </summary>
    private const string Plc = """
        { "id": "plc", "name": "PLC", "display_name": "Demo PLC", "editor": "urn:plugin:device", "groups": ["devices", "io"],
          "connectors": [
            { "type": "fix", "visu_id": "tasks", "connected_by_default_component_id": "io" },
            { "type": "VAR", "visu_id": "programs", "connections_group": "pous", "display_name": "Programs",
              "calculation_strategy": { "type": "count", "max_count": 8 } },
            { "type": "slot", "visu_id": "comm", "allow_empty": true, "display_name": "Communication" },
            { "type": "Slot", "visu_id": "port" }, { "type": "var", "visu_id": "extras", "display_name": "Extras" } ] }
        """;

    /// <summary>
    /// Here max_count is a JSON string and the strategy type is capitalised ("Size"). The first
    /// test expects SizeCalculationStrategy(16, "per_channel") and AllowEmpty false from it.
    /// </summary>
    private const string Io = """
        { "id": "io", "name": "IO", "groups": ["io"],
          "connectors": [ { "type": "var", "visu_id": "channels", "allow_empty": false,
            "calculation_strategy": { "type": "Size", "max_count": "16", "io_strategy": "per_channel" } } ] }
        """;

    /// <summary>
    /// Builds a new dictionary on every call, so Without can remove entries without changing other
    /// archives. The component files sit under both "content/" and "Content/".
    /// visu_connections.json has six entries, one of them of type "Hologram", and only the metadata
    /// carries the target id passed in.
    /// </summary>
    private static Dictionary<string, string> Entries(string id) => new()
    {
        ["content/plc.json"] = Plc,
        ["Content/io.json"] = Io,
        ["visu_connections.json"] = """
            [ { "Type": "Default", "GroupUniqueId": "io", "ConnectorIDs": ["channels", "comm"] },
              { "Type": "POUs", "ConnectorId": "programs" }, { "Type": "TaskManager", "TaskConnectorId": "tasks" },
              { "Type": "Device", "ConnectorId": "plc" }, { "Type": "communications", "ConnectorId": "comm" },
              { "Type": "Hologram", "ConnectorId": "x" } ]
            """,
        ["mod_connections.json"] = """
            [ { "ModificationName": "Standard", "ModificationDescription": "With IO",
                "ConnectedComponents": [ { "ConnectorId": "tasks", "ComponentId": "io" } ],
                "ConnectableComponents": [ { "ConnectorId": "comm", "ComponentIds": ["io", "plc"] } ] } ]
            """,
        ["metadata.json"] = $$"""{ "UniqueId": "{{id}}", "DisplayName": "Target {{id}}", "Producer": "Works", "Version": "1.2" }""",
        ["plcfiles.json"] = """
            { "Upload": [ { "Id": "FullLoad", "Files": ["app.bin", "config.json"] }, { "Id": "HotReload", "Files": ["app.hot"] } ] }
            """
    };

    /// <summary>
    /// Writes each entry into a new GUID-named zip and returns its path. The zip is disposed when
    /// the method ends, so the archive is complete before a caller reads it.
    /// </summary>
    private string Archive(Dictionary<string, string> entries)
    {
        var path = Path.Combine(_caller.Folder, $"{Guid.NewGuid()}.zip");
        using var zip = ZipFile.Open(path, ZipArchiveMode.Create);
        foreach (var (name, text) in entries)
        {
            // The writer is disposed at the end of each pass, which flushes and closes the entry
            // stream before the next CreateEntry. A ZipArchive in Create mode refuses to create an
            // entry while an earlier one is still open.
            using var writer = new StreamWriter(zip.CreateEntry(name).Open());
            writer.Write(text);
        }

        return path;
    }

    /// <summary>
    /// Send is awaited before the events are read, so the test relies on the event being sent by
    /// the time the message has been handled.
    /// </summary>
    private async Task<DeviceTargetRepositoryInitialized> Load(params string[] paths)
    {
        await _caller.Dal.TargetSerializer.Send(new DeserializeDeviceTargetsFromPath(paths, _caller.Handler));
        // Assert.Single fails on no event or on more than one, so the test expects a single event
        // for all the given archives, including when some of them fail.
        return Assert.IsType<DeviceTargetRepositoryInitialized>(Assert.Single(_caller.Events.Messages));
    }

    /// <summary>
    /// A target that is not found comes back as an Option that the tests unwrap to null.
    /// </summary>
    private Task<Option<DeviceTarget>> Target(string id) =>
        _caller.Dal.DeviceTargetRepository.Ask<Option<DeviceTarget>>(new LoadDeviceTargetByUniqueId(id));

    private Task<Option<Component>> Component(string targetId, string componentId) =>
        _caller.Dal.DeviceTargetRepository.Ask<Option<Component>>(new LoadComponentById(targetId, componentId));

    /// <summary>
    /// Both archives are the same except for the id in metadata.json, so the test expects each
    /// archive to give its own target.
    /// </summary>
    [Fact]
    public async Task Loading_several_archives_reports_every_target_with_all_its_parts()
    {
        var initialized = await Load(Archive(Entries("alpha")), Archive(Entries("beta")));

        Assert.Empty(_caller.Errors.Messages);
        // The ids are sorted because the test does not depend on the order in which the targets
        // are reported.
        Assert.Equal(["alpha", "beta"], initialized.DeviceTargets.Select(t => t.Metadata.TargetUniqueId).Order());
        var alpha = initialized.DeviceTargets.Single(t => t.Metadata.TargetUniqueId == "alpha");
        Assert.Equal(new Metadata("alpha", "Target alpha", "Works", "1.2"), alpha.Metadata);

        var plc = alpha.Components.Single(c => c.Id == "plc");
        // ContentSource is expected to be the component's JSON text unchanged, character for
        // character.
        Assert.Equal(Plc, plc.ContentSource);
        Assert.Equal(["devices", "io"], plc.Groups!);
        // The "fix" connector keeps its connected_by_default_component_id, "io", as the component
        // connected by default.
        Assert.Equal(new FixConnector("tasks", "io"), plc.Connectors[0]);
        var programs = Assert.IsType<VarConnector>(plc.Connectors[1]);
        // AllowEmpty is expected to be true here although this connector has no allow_empty key.
        // The same default shows in the "port" and "extras" connectors below.
        Assert.Equal(("programs", true, "pous", "Programs"), (programs.ConnectorId, programs.AllowEmpty, programs.ConnectionsGroup, programs.DisplayName));
        Assert.Equal(new CountCalculationStrategy(8), programs.CalculationStrategy.Unwrap());
        // "slot" and "Slot" both give a SlotConnector, and a missing display name gives null.
        Assert.Equal(new SlotConnector("comm", null, true, null, "Communication"), plc.Connectors[2]);
        Assert.Equal(new SlotConnector("port", null, true, null, null), plc.Connectors[3]);
        // A connector without calculation_strategy is expected to carry the default (empty)
        // Option.
        Assert.Equal(new VarConnector("extras", null, true, null, default, "Extras"), plc.Connectors[4]);
        var channels = Assert.IsType<VarConnector>(Assert.Single(alpha.Components.Single(c => c.Id == "io").Connectors));
        Assert.False(channels.AllowEmpty);
        // The text "16" is expected as the number 16, and io_strategy is expected to be carried
        // over.
        Assert.Equal(new SizeCalculationStrategy(16, "per_channel"), channels.CalculationStrategy.Unwrap());

        // Groups are expected to be gathered from each component's "groups" list. plc is in
        // "devices" and "io", and io is in "io", which gives "io: io, plc". The GroupNames part
        // must join to nothing. Both lists are sorted so that set order does not matter.
        Assert.Equal(["devices: plc", "io: io, plc"], alpha.Groups
            .Select(g => $"{g.Name}: {string.Join(", ", g.ComponentIds.Order())}{string.Join("", g.GroupNames)}").Order());

        // There are six visual entries but five are expected, so the "Hologram" type is expected
        // to be dropped.
        Assert.Equal(5, alpha.VisualConnectors.Count());
        // The "Default" entry is expected first, as a VisualConnector with its group id and
        // connector ids.
        var group = Assert.IsType<VisualConnector>(alpha.VisualConnectors.First());
        Assert.Equal("io", group.GroupUniqueId);
        Assert.Equal(["channels", "comm"], group.ConnectorIds);
        // The other connectors are expected in file order. The lowercase "communications" is
        // expected to map to CommunicationVisualConnector.
        Assert.Equal<BaseVisualConnector>([new PouVisualConnector("programs"), new TaskManagerVisualConnector("tasks"),
            new DeviceVisualConnector("plc"), new CommunicationVisualConnector("comm")], alpha.VisualConnectors.Skip(1));

        // ConnectedComponents maps a connector id to a component id, so "tasks" gives "io".
        var modification = Assert.Single(alpha.Modifications);
        Assert.Equal(("Standard", "With IO", "io"), (modification.Name, modification.Description, modification.ConnectedComponents["tasks"]));
        Assert.Equal(["io", "plc"], modification.ConnectableComponents["comm"].Select(c => c.Id));
        // Assert.Same shows that the modification refers to the target's own Component object for
        // "plc", not to a second copy.
        Assert.Same(plc, modification.ConnectableComponents["comm"][1]);

        Assert.Equal<string>(["app.bin", "config.json"], alpha.ProjectWritingFileNames.GetFileNames());
        Assert.Equal("app.hot", alpha.HotReloadFileName.FileName.Value);
    }

    [Fact]
    public async Task Broken_archives_go_to_the_error_handler_and_the_others_still_load()
    {
        // Gives a full archive for the target "broken" with one entry removed.
        Dictionary<string, string> Without(string entry)
        {
            var entries = Entries("broken");
            entries.Remove(entry);
            return entries;
        }

        // Both component files are removed and plc.json is put at the archive root, so the archive
        // has a component JSON but none under the content folder.
        var noComponents = Without("content/plc.json");
        noComponents.Remove("Content/io.json");
        noComponents["plc.json"] = Plc;
        var refused = Entries("refused");
        // The truncated JSON fails to parse, so this archive is expected to report a
        // JsonException.
        refused["content/bad.json"] = "{ \"id\": ";
        var missing = new[] { "visu_connections.json", "mod_connections.json", "metadata.json", "plcfiles.json" };

        // Seven archives are sent: four each missing one top-level file, the one without
        // components, the one with bad JSON, and a good one. Six errors are expected, one for each
        // failing archive, while the good target still loads.
        var initialized = await Load([.. missing.Select(entry => Archive(Without(entry))), Archive(noComponents),
            Archive(refused), Archive(Entries("good"))]);

        Assert.Equal("good", Assert.Single(initialized.DeviceTargets).Metadata.TargetUniqueId);
        var errors = _caller.Errors.Messages.Cast<Exception>().ToArray();
        Assert.Equal(6, errors.Length);
        Assert.Contains(errors, e => e is InvalidOperationException && e.Message == "Target Archive not countain components");
        Assert.Contains(errors, e => e is JsonException);
        // Each missing file is expected to be named in its own error message.
        Assert.All(missing, entry => Assert.Contains(errors, e => e.Message == $"File '{entry}' not found in target archive"));
    }

    [Fact]
    public async Task A_target_is_found_by_its_unique_id()
    {
        await Load(Archive(Entries("alpha")));

        Assert.Equal("Target alpha", (await Target("alpha")).Unwrap()!.Metadata.DisplayName);
        // An id that was never loaded gives no target.
        Assert.Null((await Target("omega")).Unwrap());
    }

    [Fact]
    public async Task A_component_is_found_whatever_the_case_of_its_id()
    {
        await Load(Archive(Entries("alpha")));

        // Asking for "IO" finds the component "io", so the lookup is expected to ignore case. An
        // unknown target or an unknown component both give no result.
        var io = (await Component("alpha", "IO")).Unwrap()!;
        Assert.Equal(("io", Io), (io.Id, io.ContentSource));
        Assert.Null((await Component("omega", "io")).Unwrap());
        Assert.Null((await Component("alpha", "motor")).Unwrap());
    }

    [Fact]
    public async Task A_created_target_can_be_looked_up_and_a_second_with_its_id_is_refused()
    {
        await Load(Archive(Entries("alpha")));
        var alpha = (await Target("alpha")).Unwrap()!;

        // Both copies of alpha use the id "gamma" and differ only in display name. The second
        // create is expected to fail with one InvalidOperationException and to leave the first
        // copy in place.
        await _caller.Dal.DeviceTargetRepository.Send(new CreateTarget(alpha with { Metadata = alpha.Metadata with { TargetUniqueId = "gamma" } }));
        await _caller.Dal.DeviceTargetRepository.Send(new CreateTarget(alpha with { Metadata = alpha.Metadata with { TargetUniqueId = "gamma", DisplayName = "Other" } }));

        Assert.IsType<InvalidOperationException>(Assert.Single(_caller.Errors.Messages));
        var gamma = (await Target("gamma")).Unwrap()!;
        Assert.Equal("Target alpha", gamma.Metadata.DisplayName);
        Assert.Equal(alpha.Components.Select(c => (c.Id, c.ContentSource)), gamma.Components.Select(c => (c.Id, c.ContentSource)));
        Assert.Equal(alpha.Components.SelectMany(c => c.Connectors), gamma.Components.SelectMany(c => c.Connectors));
        Assert.Equal(alpha.VisualConnectors.Skip(1), gamma.VisualConnectors.Skip(1));
        Assert.Equal(alpha.Groups.Select(g => g.Name), gamma.Groups.Select(g => g.Name));
        Assert.Equal(["io", "plc"], Assert.Single(gamma.Modifications).ConnectableComponents["comm"].Select(c => c.Id));
        Assert.Equal(alpha.ProjectWritingFileNames.GetFileNames(), gamma.ProjectWritingFileNames.GetFileNames());
        Assert.Equal("app.hot", gamma.HotReloadFileName.FileName.Value);
        Assert.Equal("io", (await Component("gamma", "io")).Unwrap()!.Id);
    }
}
