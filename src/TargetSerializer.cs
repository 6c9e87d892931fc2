/*
 * Turns a set of archive paths into device target store models through a two-stage channel
 * pipeline. The command handler does not read anything itself: it hands the paths and
 * DeserializeBy to the repository, which invokes DeserializeBy as its loader. Each archive is
 * first read into a LoadedArchive of raw strings, then parsed and JSON-deserialized into a
 * DeviceTargetStoreModel whose groups are derived from the parsed components. An exception in
 * either stage is sent to the error handler and turns only that archive into None, so the
 * remaining archives still load.
 */
using System.Collections.Immutable;
using System.IO.Compression;
using System.Text.Json;
using System.Text.Json.Serialization;
using AgentModel;
using AgentModel.Contract;
using FunctionalProgramming;
using Open.ChannelExtensions;
using ProjectTree.Application.Domain;
using ProjectTree.Application.Domain.DeviceTarget;
using ProjectTree.Application.Messages;
using ProjectTree.Application.Messages.Loading;
using ProjectTree.DAL.JsonConverters;
using ProjectTree.DAL.StoreModels;
using ProjectTree.DAL.StoreModels.DeviceTarget;
using ProjectTree.DAL.StoreModels.DeviceTarget.Modification;
using ProjectTree.DAL.StoreModels.DeviceTarget.VisualConnectors;
using TargetParser;
using static FunctionalProgramming.Prelude;

namespace ProjectTree.DAL;

/// <summary>
/// Agent responsible for deserializing targets,
/// which represent compressed archives containing information about components,
/// visual connectors, modifications, metadata, and uploadDownloadFiles.
/// </summary>
internal sealed class TargetSerializer : BaseAgent
{
    /// <summary>
    /// Receives every exception raised while reading or deserializing an archive, and is also
    /// passed to the base agent.
    /// </summary>
    private readonly IAgent<Exception> _errorHandler;
    private readonly IRepositoryAgent<DeviceTarget> _deviceTargetRepository;
    private readonly ITargetParser _parser;

    /// <summary>
    /// Shared by every DeserializeArchiveEntry call: property names match regardless of case, and
    /// trailing commas and comments in the archive JSON are tolerated.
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
            new VisualConnectorConverter(),
            new FListJsonConverterFactory()
        }
    };

    public TargetSerializer(
        IAgent<Exception> errorHandler,
        IRepositoryAgent<DeviceTarget> deviceTargetRepository,
        ITargetParser parser,
        IAgent<LogMessage>? logAgent = null
    )
        : base(errorHandler, logAgent)
    {
        _errorHandler = errorHandler;
        _deviceTargetRepository = deviceTargetRepository;
        _parser = parser;

        RegisterHandler<DeserializeDeviceTargetsFromPath>(HandleDeserializeDeviceTargetsFromPath);
    }

    /// <summary>
    /// Deserialization happens only when the repository calls the DeserializeBy callback it
    /// receives here, together with the paths and the command's Handler.
    /// </summary>
    private Task HandleDeserializeDeviceTargetsFromPath(DeserializeDeviceTargetsFromPath command) =>
        _deviceTargetRepository.Send(
            new DeviceTargetRepository.Initialize(
                command.DeviceTargetPaths,
                command.Handler,
                DeserializeBy
            )
        );

    /// <summary>
    /// Returns the successfully loaded targets; failed or empty archives are silently absent from
    /// the result because their errors have already gone to the error handler.
    /// </summary>
    private async Task<IEnumerable<DeviceTargetStoreModel>> DeserializeBy(IEnumerable<string> fileNames)
    {
        // AddFirst prepends, so the list holds targets in reverse of the order ReadAll delivers
        // them, and delivery order is not tied to the order of fileNames.
        var deserializedTargets = FList<DeviceTargetStoreModel>.Empty;

        // The first stage only starts each archive load and passes its task on. The second stage
        // awaits up to two of these tasks at once and feeds each loaded archive into
        // DeserializeTargetFromJson. ReadAll then keeps only the Some results.
        await fileNames
            .ToChannel()
            .Pipe(async targetPath => await LoadTargetEntries(targetPath))
            .PipeAsync(
                2,
                async ValueTask<Option<DeviceTargetStoreModel>> (task) =>
                    await task.Bind(DeserializeTargetFromJson)
            )
            .ReadAll(
                opt =>
                    opt.Tap(targetStoreModel =>
                        deserializedTargets = deserializedTargets.AddFirst(targetStoreModel)
                    )
            );

        // Empty input, or input where every archive failed, yields an empty list rather than an
        // error.
        return deserializedTargets;
    }

    /// <summary>
    /// Reads the whole archive into memory as strings, so no ZipArchive outlives this method. Any
    /// exception thrown inside, including the missing-entry checks below, becomes None after being
    /// sent to the error handler.
    /// </summary>
    private Task<Option<LoadedArchive>> LoadTargetEntries(string targetPath) =>
        TryCatch<LoadedArchive>(
                () =>
                    ZipFile
                        .OpenRead(targetPath)
                        .Using(async archive =>
                        {
                            // An entry counts as a component when its name contains ".json"
                            // anywhere and its full path starts with "content" in any case. For
                            // example, "Content/motor.json" qualifies, while "metadata.json" at
                            // the archive root does not.
                            var componentEntries = archive
                                .Entries.Where(entry =>
                                    entry.Name.Contains(".json")
                                    && entry.FullName.StartsWith(
                                        "content",
                                        StringComparison.InvariantCultureIgnoreCase
                                    )
                                )
                                .ToImmutableArray();
                            // An archive without component entries is rejected as a whole rather
                            // than loaded empty.
                            if (componentEntries.Length < 1)
                                throw new InvalidOperationException(
                                    string.Format(
                                        Properties.Resources.TargetArchiveNotCountainComponents,
                                        targetPath
                                    )
                                );

                            // ToBlockingEnumerable blocks the current thread until every component
                            // entry has been read, one after another.
                            var components = FList.CreateRange<string>(
                                LoadComponents(componentEntries).ToBlockingEnumerable().ToArray()
                            );
                            // All four named entries are mandatory; if any is missing,
                            // LoadArchiveEntry throws and the whole archive is skipped.
                            var visualConnectors = await LoadArchiveEntry(archive, "visu_connections.json", targetPath);
                            var modifications = await LoadArchiveEntry(archive, "mod_connections.json", targetPath);
                            var metadata = await LoadArchiveEntry(archive, "metadata.json", targetPath);
                            var uploadDownloadFiles = await LoadArchiveEntry(archive, "plcfiles.json", targetPath);

                            return new LoadedArchive(
                                targetPath,
                                components,
                                visualConnectors,
                                modifications,
                                metadata,
                                uploadDownloadFiles
                            );
                        }),
                CancellationToken.None
            )
            .Match<LoadedArchive, Option<LoadedArchive>>(
                archive => Task.FromResult(Some(archive)),
                exception => TaskEx.Pure<Option<LoadedArchive>>(_errorHandler.Send(exception), None)
            );

    /// <summary>
    /// Parses each component through the target parser and deserializes the remaining entries with
    /// the shared JSON options. The first failure aborts the whole archive.
    /// </summary>
    private Task<Option<DeviceTargetStoreModel>> DeserializeTargetFromJson(LoadedArchive? loadedArchive)
    {
        var result = TryCatch(Option<DeviceTargetStoreModel> () =>
        {
            if (loadedArchive is null)
                return (DeviceTargetStoreModel?)null;

            // Choose wraps every component in Some, so a component that fails to parse throws and
            // fails the archive rather than being dropped. The original JSON text is kept
            // alongside the translated component as Source.
            var components = loadedArchive.Components.Choose(componentAsString =>
                Some(
                    new ComponentWithSourceStoreModel
                    {
                        Component = Translator.From(_parser.ParseComponent(componentAsString)),
                        Source = componentAsString
                    }
                )
            );
            // Each of these calls throws when the entry's JSON is the literal null, which also
            // fails the archive.
            var visualConnectors = DeserializeArchiveEntry<FList<BaseVisualConnectorStoreModel>>(
                loadedArchive.VisualConnectors
            );
            var modifications = DeserializeArchiveEntry<FList<ModificationStoreModel>>(
                loadedArchive.Modifications
            );
            var metadata = DeserializeArchiveEntry<MetadataStoreModel>(loadedArchive.Metadata);
            var uploadDownloadFiles = DeserializeArchiveEntry<UploadDownloadFilesStoreModel>(
                loadedArchive.UploadDownloadFiles
            );

            // Only an archive whose component list is empty produces None without an error report.
            if (!components.IsEmpty)
                return Some(
                    new DeviceTargetStoreModel(
                        metadata,
                        components,
                        loadedArchive.Path,
                        FList.CreateRange<GroupStoreModel>(FindGroups(components).ToArray()),
                        visualConnectors.Choose(connector => connector.AsOption()),
                        modifications,
                        uploadDownloadFiles
                    )
                );

            return None;
        });

        // Successful results pass through unchanged; an exception is reported and replaced by
        // None, matching how LoadTargetEntries handles failures.
        return result.Match<Task<Option<DeviceTargetStoreModel>>>(
            Task.FromResult,
            exception => TaskEx.Pure<Option<DeviceTargetStoreModel>>(_errorHandler.Send(exception), None)
        );
    }

    /// <summary>
    /// Matches on the entry's file name without its folder, compared case-sensitively.
    /// SingleOrDefault throws if two folders both contain, say, "metadata.json", and that failure
    /// skips the archive like a missing entry does.
    /// </summary>
    private static Task<string> LoadArchiveEntry(
        ZipArchive archive,
        string entryKey,
        string targetPath
    )
    {
        var entry = archive
            .Entries.SingleOrDefault(entry => entry.Name.Equals(entryKey, StringComparison.Ordinal));
        if (entry is null)
            throw new InvalidOperationException(
                string.Format(Properties.Resources.FileNotFoundInTarget, entryKey, targetPath)
            );

        // Both the entry stream and the reader are disposed once the full text has been read.
        return entry.Open().UsingAsync(entryStream =>
            new StreamReader(entryStream).Using(reader =>
                reader.ReadToEndAsync()));
    }

    /// <summary>
    /// Converts an archive entry's text into T and never returns null. Malformed JSON raises a
    /// JsonException, and a JSON null raises InvalidOperationException.
    /// </summary>
    private T DeserializeArchiveEntry<T>(string source)
    {
        var deserializeModel = JsonSerializer.Deserialize<T>(source, _jsonSerializerOptions);
        if (deserializeModel is null)
            throw new InvalidOperationException();

        return deserializeModel;
    }

    /// <summary>
    /// Inverts component-to-group membership. For example, component A with groups [x, y] and B
    /// with [x] yield x = [A, B] and y = [A]. Components with null Groups join no group, and a
    /// component that lists a group twice appears in it twice.
    /// </summary>
    private static IEnumerable<GroupStoreModel> FindGroups(
        IEnumerable<ComponentWithSourceStoreModel> componentsStoreModels
    )
    {
        var groups = new Dictionary<string, Group>();

        foreach (var componentWithSource in componentsStoreModels)
            if (componentWithSource.Component.Groups is not null)
                foreach (var groupName in componentWithSource.Component.Groups)
                    if (!groups.TryGetValue(groupName, out var group))
                        groups[groupName] = new Group(
                            groupName,
                            [componentWithSource.Component.Id]
                        );
                    else
                        group.ComponentsIds.Add(componentWithSource.Component.Id);

        // Every group built here has an empty sub-group list, because Group is created without
        // groupsNames. Output order follows dictionary enumeration.
        return groups.Select(item =>
            new GroupStoreModel(
                item.Value.Name,
                item.Value.ComponentsIds.ToFList(),
                item.Value.GroupsNames.ToFList()
            )
        );
    }

    /// <summary>
    /// Mutable accumulator used only inside FindGroups, where ComponentsIds grows as more members
    /// are found.
    /// </summary>
    private class Group(
        string name,
        IEnumerable<string> componentsIds,
        IEnumerable<string>? groupsNames = null
    )
    {
        internal string Name { get; } = name;
        internal List<string> ComponentsIds { get; } = [.. componentsIds];
        internal List<string> GroupsNames { get; } = groupsNames?.ToList() ?? [];
    }


    /// <summary>
    /// Holds an archive's raw, still-unparsed text so that reading and parsing can run as separate
    /// pipeline stages.
    /// </summary>
    private class LoadedArchive(
        string path,
        FList<string> components,
        string visualConnectors,
        string modifications,
        string metadata,
        string uploadDownloadFiles
    )
    {
        internal FList<string> Components { get; } = components;
        internal string VisualConnectors { get; } = visualConnectors;
        internal string Path { get; } = path;
        internal string Modifications { get; } = modifications;
        internal string Metadata { get; } = metadata;
        internal string UploadDownloadFiles { get; } = uploadDownloadFiles;
    }

    /// <summary>
    /// Yields the components in entry order, fully reading and disposing one entry before opening
    /// the next.
    /// </summary>
    private static async IAsyncEnumerable<string> LoadComponents(
        IImmutableList<ZipArchiveEntry> components
    )
    {
        foreach (var componentSource in components)
            yield return await componentSource
                .Open()
                .UsingAsync(componentStream => new StreamReader(componentStream).Using(reader => reader.ReadToEndAsync()));
    }
}
