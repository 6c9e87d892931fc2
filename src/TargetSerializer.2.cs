/*
 * Converts device target zip archives into store models for the device target repository. When a
 * DeserializeDeviceTargetsFromPath command arrives, the agent sends the repository an Initialize
 * message with the paths, the caller's handler and DeserializeBy as the loading function.
 * DeserializeBy runs the paths through a channel in two stages. The first stage opens each archive
 * and reads its JSON entries as raw text into a LoadedArchive. The second stage parses up to two
 * of those at a time into a DeviceTargetStoreModel. A failure in either stage is sent to the error
 * handler and that archive yields None, so the remaining paths still load.
 */
using System.Collections.Immutable;
using System.IO.Compression;
using System.Text.Json;
using System.Text.Json.Serialization;
using AgentModel;
using AgentModel.Contract;
using FunctionalProgramming;
using Open.ChannelExtensions;
using ProjectTree.Application.Messages;
using ProjectTree.DAL.DeviceTargetRepository;
using ProjectTree.DAL.JsonConverters;
using ProjectTree.DAL.StoreModels.DeviceTarget;
using ProjectTree.DAL.StoreModels.DeviceTarget.Modification;
using ProjectTree.DAL.StoreModels.DeviceTarget.VisualConnectors;
using PlcComponentModels;
using TargetParser;
using static FunctionalProgramming.Prelude;
using DomainDeviceTarget = ProjectTree.Application.Domain.DeviceTarget.DeviceTarget;

namespace ProjectTree.DAL;

internal sealed class TargetSerializer : BaseAgent
{
    private readonly IAgent<Exception> _errorHandler;
    private readonly IRepositoryAgent<DomainDeviceTarget> _deviceTargetRepository;
    private readonly ITargetParser _parser;

    /// <summary>
    /// Lets the JSON files use any property-name casing, trailing commas and comments. The three
    /// converters are needed to read the connector, calculation strategy and visual connector types
    /// in the entry models.
    /// </summary>
    private readonly JsonSerializerOptions _jsonSerializerOptions = new()
    {
        PropertyNameCaseInsensitive = true,
        AllowTrailingCommas = true,
        ReadCommentHandling = JsonCommentHandling.Skip,
        Converters =
        {
            new ConnectorConverter(),
            new CalculationStrategyConverter(),
            new VisualConnectorConverter()
        }
    };

    public TargetSerializer(IAgent<Exception> errorHandler, IRepositoryAgent<DomainDeviceTarget> deviceTargetRepository, ITargetParser parser, IAgent<LogMessage>? logAgent = null) : base(errorHandler, logAgent)
    {
        _errorHandler = errorHandler;
        _deviceTargetRepository = deviceTargetRepository;
        _parser = parser;

        // This is the only message type the agent registers, so every other message is left to the
        // base agent.
        RegisterHandler<DeserializeDeviceTargetsFromPath>(HandleDeserializeDeviceTargetsFromPath);
    }

    /// <summary>
    /// No file is read here. The repository receives DeserializeBy as a function and decides when
    /// to call it with the paths.
    /// </summary>
    private Task HandleDeserializeDeviceTargetsFromPath(DeserializeDeviceTargetsFromPath command) =>
        _deviceTargetRepository.Send(new Initialize(command.DeviceTargetPaths, command.Handler, DeserializeBy));

    private async Task<IEnumerable<DeviceTargetStoreModel>> DeserializeBy(IEnumerable<string> fileNames)
    {
        // Results are prepended with AddFirst as they finish. The returned sequence therefore runs
        // in reverse completion order, not in the order of the input paths, and failed archives
        // are absent from it.
        var deserializedTargets = FList<DeviceTargetStoreModel>.Empty;
        
        // Paths are read one by one in the first stage. The second stage awaits each load task and
        // binds its option to JSON deserialization with a concurrency of two. ReadAll keeps only
        // the Some results.
        await fileNames.ToChannel()
            .Pipe(async (string targetPath) => await LoadTargetEntries(targetPath))
            .PipeAsync(2,
                async (Task<Option<LoadedArchive>> opt) =>
                    await opt.Bind(DeserializeTargetFromJson))
            .ReadAll(m => m.Tap(targetStoreModel => { deserializedTargets = deserializedTargets.AddFirst(targetStoreModel); }));

        return deserializedTargets;
    }

    /// <summary>
    /// Every exception thrown inside TryCatch, whether from opening the zip, a missing entry or an
    /// empty content folder, ends up in the failure branch of the Match below.
    /// </summary>
    private Task<Option<LoadedArchive>> LoadTargetEntries(string targetPath)
    {
        var result = TryCatch(() =>
        {
            return ZipFile.OpenRead(targetPath)
                .Using(async (ZipArchive archive) =>
                {
                    // An entry counts as a component when its name contains ".json" anywhere and
                    // its full path starts with "content", ignoring case. For example,
                    // "Content/pump.json" is included, while a root-level "metadata.json" is not.
                    var components = archive.Entries.Where(entry =>
                        entry.Name.Contains(".json") &&
                        entry.FullName.StartsWith("content",
                            StringComparison.InvariantCultureIgnoreCase)).ToImmutableArray();

                    if (components.Length < 1)
                    {
                        throw new InvalidOperationException(string.Format(Properties.Resources.TargetArchiveNotCountainComponents, targetPath));
                    }

                    var path = targetPath;
                    var componentTexts = new List<string>(); 
                    // ToBlockingEnumerable blocks until each component text has been read. The
                    // list keeps the archive's entry order.
                    foreach (var component in LoadComponents(components).ToBlockingEnumerable())
                    {
                        componentTexts.Add(component);
                    }

                    var componentTextList = FList.CreateRange(componentTexts.ToArray());

                    // All four fixed entries are required. They are matched by exact,
                    // case-sensitive file name in any folder, and a missing one throws.
                    var visualConnectors = await LoadArchiveEntry(archive, "visu_connections.json",
                        targetPath);
                    var modifications =
                        await LoadArchiveEntry(archive, "mod_connections.json", targetPath);
                    var metadata =
                        await LoadArchiveEntry(archive, "metadata.json", targetPath);
                    var uploadDownloadFiles =
                        await LoadArchiveEntry(archive, "plcfiles.json", targetPath);

                    return new LoadedArchive(path, componentTextList, visualConnectors, modifications, metadata,
                        uploadDownloadFiles);
                });
        }, CancellationToken.None);
        // On success the archive is wrapped in Some. On failure the exception is sent to the error
        // handler and None is returned, so one bad archive does not stop the channel.
        return result.Match(
            archive => Task.FromResult(Some(archive)),
            exception => TaskEx.Pure<Option<LoadedArchive>>(_errorHandler.Send(exception), None));
    }

    /// <summary>
    /// Reads each component entry completely as text, one after another, yielding the strings in
    /// list order.
    /// </summary>
    private static async IAsyncEnumerable<string> LoadComponents(IImmutableList<ZipArchiveEntry> components)
    {
        foreach (var component in components)
        {
            yield return await component.Open().UsingAsync(componentStream =>
                new StreamReader(componentStream).Using(reader => reader.ReadToEndAsync()));
        }
    }

    /// <summary>
    /// A null archive yields None. Any exception from parsing a component or from a JSON entry
    /// sends the error to the error handler and drops the whole archive.
    /// </summary>
    private Task<Option<DeviceTargetStoreModel>> DeserializeTargetFromJson(LoadedArchive? loadedArchive)
    {
        var result = TryCatch<Option<DeviceTargetStoreModel>>(() =>
        {
            if (loadedArchive is null)
            {
                return None;
            }

            // The selector always returns Some, so every component is kept. Each one stores its
            // parsed, translated model together with its original text.
            var componentsStoreModels = loadedArchive.Components
                .Choose(componentAsString =>
                    Some(new ComponentWithSourceStoreModel{Component = Translator.From(_parser.ParseComponent(componentAsString)), Source = componentAsString}));

            var visualConnectors =
                DeserializeArchiveEntry<IEnumerable<BaseVisualConnectorStoreModel>>(loadedArchive.VisualConnectors);
            var modifications =
                DeserializeArchiveEntry<IImmutableList<ModificationStoreModel>>(loadedArchive.Modifications);
            var metadata =
                DeserializeArchiveEntry<MetadataStoreModel>(loadedArchive.Metadata);
            var uploadDownloadFiles =
                DeserializeArchiveEntry<UploadDownloadFilesStoreModel>(loadedArchive.UploadDownloadFiles);

            // This check can only yield None when Components is empty. LoadTargetEntries already
            // rejects archives with no component entries.
            return componentsStoreModels.IsEmpty
                ? None
                : Some(new DeviceTargetStoreModel(
                    metadata,
                    componentsStoreModels,
                    loadedArchive.Path,
                    FList.CreateRange([.. FindGroups(componentsStoreModels)]),
                    FList.CreateRange([.. visualConnectors]),
                    FList.CreateRange([.. modifications]),
                    uploadDownloadFiles
                ));
        });

        return result.Match(
            Task.FromResult,
            exception => TaskEx.Pure<Option<DeviceTargetStoreModel>>(_errorHandler.Send(exception), None));
    }

    /// <summary>
    /// SingleOrDefault throws if two entries in different folders share the same name. That
    /// exception is caught by the caller's TryCatch like a missing entry would be.
    /// </summary>
    private static Task<string> LoadArchiveEntry(ZipArchive archive, string entryKey, string targetPath)
    {
        var entry = archive.Entries.SingleOrDefault(entry => entry.Name.Equals(entryKey, StringComparison.Ordinal));
        if (entry is null)
        {
            throw new InvalidOperationException(string.Format(Properties.Resources.FileNotFoundInTarget, targetPath, entryKey));
        }

        return entry.Open().UsingAsync(entryStream =>
            new StreamReader(entryStream).Using(reader => reader.ReadToEndAsync()));
    }

    /// <summary>
    /// A document that deserializes to null, such as the literal "null", throws here. This causes
    /// the whole archive to be dropped.
    /// </summary>
    private T DeserializeArchiveEntry<T>(string source)
    {
        var deserializationResult = JsonSerializer.Deserialize<T>(source,
            _jsonSerializerOptions);
        if (deserializationResult is null)
        {
            throw new InvalidOperationException();
        }

        return deserializationResult;
    }

    /// <summary>
    /// Inverts the component-to-groups relation into groups with member ids. For example, component
    /// A with groups [g1, g2] and component B with [g1] give g1: [A, B] and g2: [A]. Components
    /// with null Groups are skipped. GroupsNames is always empty, because Group is built here
    /// without its third argument.
    /// </summary>
    private static IEnumerable<GroupStoreModel> FindGroups(IEnumerable<ComponentWithSourceStoreModel> componentsStoreModels)
    {
        var groupById = new Dictionary<string, Group>();
        foreach (var componentWithSource in componentsStoreModels)
        {
            if (componentWithSource.Component.Groups is not null)
            {
                foreach (var group in componentWithSource.Component.Groups)
                {
                    if (!groupById.TryGetValue(group, out var existingGroup))
                    {
                        groupById[group] = new Group(group, [componentWithSource.Component.Id]);
                    }
                    else
                    {
                        existingGroup.ComponentsIds.Add(componentWithSource.Component.Id);
                    }
                }
            }
        }

        return groupById.Select(item => new GroupStoreModel(item.Value.Name, item.Value.ComponentsIds.ToFList(), item.Value.GroupsNames.ToFList()));
    }

    /// <summary>
    /// A mutable accumulator used only within FindGroups. ComponentsIds grows as later components
    /// name the same group.
    /// </summary>
    private class Group
    {
        internal string Name { get; }

        internal List<string> ComponentsIds { get; }

        internal List<string> GroupsNames { get; }

        internal Group(string name, IEnumerable<string> componentsIds, IEnumerable<string>? groupsNames = null)
        {
            Name = name;
            ComponentsIds = componentsIds.ToList();
            GroupsNames = groupsNames?.ToList() ?? [];
        }
    }

    /// <summary>
    /// Holds the raw, still-unparsed texts of one archive, carried from the loading stage to the
    /// JSON stage together with its file path.
    /// </summary>
    private class LoadedArchive
    {
        internal FList<string> Components { get; }

        internal string VisualConnectors { get; }

        internal string Path { get; }

        internal string Modifications { get; }

        internal string Metadata { get; }

        internal string UploadDownloadFiles { get; }

        internal LoadedArchive(string path, FList<string> components, string visualConnectors, string modifications, string metadata,
            string uploadDownloadFiles)
        {
            Components = components;
            VisualConnectors = visualConnectors;
            Path = path;
            Modifications = modifications;
            Metadata = metadata;
            UploadDownloadFiles = uploadDownloadFiles;
        }
    }
}
