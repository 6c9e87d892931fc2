/*
 * Converts between the persisted store models and the application's own objects, in both
 * directions. On the read side, stored project components become deserialized component data,
 * recursing into their children. Stored devices and device targets become deserialized device data
 * and domain DeviceTarget objects, including groups, connectors, modifications and upload file
 * names. On the write side, project and device-target snapshots become store models: the project
 * writer walks the component port graph through GetConnectedComponents and stores each file name
 * relative to the project path. Both directions tag upload file lists with the FullLoad and
 * HotReload ids, so writer and reader must keep using the same two keys.
 */
using System.Collections.Immutable;
using FunctionalProgramming;
using ProjectTree.Application.BoundaryObjects;
using ProjectTree.DAL.StoreModels;

namespace ProjectTree.DAL;

/// <summary>
/// Holds only static methods with no mutable state. The two key properties are the only values
/// shared between the read and write paths.
/// </summary>
internal class Translator
{
    /// <summary>
    /// Id of the upload entry that holds the full project-writing file list.
    /// To(FileNamesForProjectWriting) writes it, and From(DeviceTargetStoreModel) requires exactly
    /// one entry with this id, compared with case-sensitive ordinal string.Equals.
    /// </summary>
    private static string FullLoadKey => "FullLoad";
    /// <summary>
    /// Id of the upload entry for hot reload. Its Files list must contain exactly one name when a
    /// device target is read back.
    /// </summary>
    private static string HotReloadKey => "HotReload";

    /// <summary>
    /// Maps a stored component to deserialized data and calls itself on every child, so an entire
    /// subtree is translated from its root.
    /// </summary>
    internal static DeserializedProjectComponentData FromComponentStoreModel(ComponentStoreModel s)
    {
        var targetComponentId = s.TargetComponentId;
        var fileNames = s.FileNames;
        var editorPluginName = s.EditorPluginName;
        // A missing Children collection becomes an empty list rather than null, so consumers can
        // enumerate children without a null check.
        var children = s.Children?
                            .Select(FromComponentStoreModel) ??
                        FList<DeserializedProjectComponentData>.Empty;
        return new DeserializedProjectComponentData(TargetComponentId: targetComponentId,
                                                    FileNames: fileNames,
                                                    EditorPluginName: editorPluginName,
                                                    Children: children);
    }

    /// <summary>
    /// Passes the POU model to FromComponentStoreModel for the shared fields, then maps the stored
    /// POU kind onto the boundary enum of the same name. Any value other than Function, Program or
    /// FunctionBlock throws InvalidOperationException instead of being guessed.
    /// </summary>
    internal static DeserializedPouComponentData FromPouComponentStoreModel(PouComponentStoreModel s)
    {
        var deserializeProjectComponentData = FromComponentStoreModel(s);
        var pouType = s.Type switch
                      {
                          StoreModels.PouType.Function      => Application.BoundaryObjects.PouType.Function,
                          StoreModels.PouType.Program       => Application.BoundaryObjects.PouType.Program,
                          StoreModels.PouType.FunctionBlock => Application.BoundaryObjects.PouType.FunctionBlock,
                          _                                 => throw new InvalidOperationException()
                      };
        return new DeserializedPouComponentData(Component: deserializeProjectComponentData,
                                                Type: pouType);
    }

    /// <summary>
    /// Only the DeviceStoreModel subtype is understood. Any other BaseDeviceStoreModel reaches the
    /// NotSupportedException at the end of the method.
    /// </summary>
    internal static DeserializedDeviceData From(BaseDeviceStoreModel model)
    {
        if (model is DeviceStoreModel s)
        {
            var deserializedProjectComponentData = FromComponentStoreModel(s.Component);
            var targetUniqueId = s.TargetUniqueId;
            var targetVersion = s.TargetVersion;
            var modificationName = s.ModificationName;
            var communicationsComponents = s.Communications
                                            .Select(FromComponentStoreModel)
                                            .ToFList();
            // The task manager is optional. Wrapping it with AsOption ensures
            // FromComponentStoreModel runs only when a task manager is stored.
            var taskManagerComponent = s.TaskManager
                                        .AsOption()
                                        .Map(FromComponentStoreModel)
                                        .Unwrap();
            var programs = s.Programs
                            .Select(FromPouComponentStoreModel);
            // When no connection settings are stored, a placeholder is built instead. It has a
            // null target component id, no file names, no children, and the connection-settings
            // plugin URN as its editor plugin name, so the device still gets a connection-settings
            // entry.
            var connectionSettings = s.ConnectionSettings
                                      .AsOption()
                                      .Match(FromComponentStoreModel,
                                          () => new DeserializedProjectComponentData(null!,
                                              FList<string>.Empty,
                                              Application.Domain.Project.ConnectionSettingsComponent.PluginUrn.ToString(),
                                              FList.CreateRange<DeserializedProjectComponentData>()));

            return new DeserializedDeviceData(DeviceComponent: deserializedProjectComponentData,
                                              TargetUniqueId: targetUniqueId,
                                              TargetVersion: targetVersion,
                                              ModificationName: modificationName,
                                              CommunicationsComponents: communicationsComponents,
                                              TaskManagerComponent: taskManagerComponent,
                                              Programs: programs,
                                              ConnectionSettings: connectionSettings);
        }

        throw new NotSupportedException();
    }

    /// <summary>
    /// Builds the domain device target. Components are translated first because each modification
    /// resolves its connectable component ids against that same component list.
    /// </summary>
    internal static Application.Domain.DeviceTarget.DeviceTarget From(StoreModels.DeviceTarget.DeviceTargetStoreModel storeModel)
    {
        var components = storeModel.Components
                                   .Select(From);
        var metadata = From(storeModel.Metadata);
        // OfType keeps only entries that are BaseVisualConnectorStoreModel and drops nulls. For
        // upload files, the FullLoad entry must occur exactly once: none hits the ?? throw, and
        // two or more makes SingleOrDefault throw. The HotReload entry must exist and hold exactly
        // one file: zero files or a missing entry yields null and throws, and more than one file
        // throws inside SingleOrDefault.
        return new Application.Domain.DeviceTarget.DeviceTarget(
            Metadata: metadata,
            Components: components,
            FileName: storeModel.FileName,
            Groups: storeModel.Groups.Select(From).ToFList(),
            VisualConnectors: storeModel.VisualConnectors
                                        .OfType<StoreModels.DeviceTarget.VisualConnectors.BaseVisualConnectorStoreModel>()
                                        .Select(ConnectorTranslator.From).ToFList(),
            Modifications: storeModel.Modifications.Select(m => From(m, components)).ToFList(),
            ProjectWritingFileNames: new Application.Domain.DeviceTarget.FileNamesForProjectWriting(
                (storeModel.UploadDownloadFiles.Upload
                           .SingleOrDefault(filenames =>
                                string.Equals(filenames.Id,
                                    FullLoadKey)) ?? throw new InvalidOperationException())
                .Files),
            HotReloadFileName: new Application.Domain.DeviceTarget.HotReloadFileName(storeModel.UploadDownloadFiles.Upload
                                                               .SingleOrDefault(filenames =>
                                                                    string.Equals(filenames.Id,
                                                                        HotReloadKey))?.Files.SingleOrDefault() ??
                                                               throw new InvalidOperationException())
        );
    }

    /// <summary>
    /// Flattens the wrapped component and its Source into one domain Component. To(Component)
    /// performs the reverse split.
    /// </summary>
    internal static Application.Domain.DeviceTarget.Component From(StoreModels.DeviceTarget.ComponentWithSourceStoreModel s)
    {
        var id = s.Component.Id;
        var name = s.Component.Name;
        var groups = s.Component.Groups;
        var displayName = s.Component.DisplayName;
        var description = s.Component.Description;

        // Each stored connector is translated by ConnectorTranslator and collected into an
        // immutable list, keeping the stored order.
        var connectors = s.Component.Connectors.Select(ConnectorTranslator.From).ToImmutableList();
        var editorPluginName = s.Component.EditorPluginName;
        var source = s.Source;

        return new Application.Domain.DeviceTarget.Component(
            Id: id,
            Name: name,
            Groups: groups,
            DisplayName: displayName,
            Description: description,
            Connectors: connectors,
            EditorPluginName: editorPluginName,
            ContentSource: source
        );
    }

    /// <summary>
    /// Reverse of From(DeviceTargetStoreModel). Every part of the snapshot goes through the
    /// matching To or From overload in this class.
    /// </summary>
    internal static StoreModels.DeviceTarget.DeviceTargetStoreModel To(Application.Domain.DeviceTargetSnapshot snapshot)
    {
        var metadata = To(snapshot.Metadata);
        var components = snapshot.Components.Select(To).ToFList();
        var fileName = snapshot.FileName;
        // The From name here resolves to the overload that takes a domain Group and returns a
        // GroupStoreModel, so this line writes groups rather than reads them.
        var groups = snapshot.Groups.Select(From).ToFList();
        var visualConnectors = snapshot.VisualConnectors.Select(ConnectorTranslator.To).ToFList();
        var modifications = snapshot.Modifications.Select(To).ToFList();

        // Always writes exactly two upload entries, FullLoad first and HotReload second. That
        // satisfies both single-entry lookups when the target is read back.
        var uploadDownloadFiles = new StoreModels.DeviceTarget.UploadDownloadFilesStoreModel
        {
            Upload = new[]
            {
                To(snapshot.ProjectWritingFileNames),
                To(snapshot.HotReloadFileName)
            }.ToImmutableArray()
        };

        return new StoreModels.DeviceTarget.DeviceTargetStoreModel(metadata: metadata,
                                          components: components,
                                          fileName: fileName,
                                          groups: groups,
                                          visualConnectors: visualConnectors,
                                          modifications: modifications,
                                          uploadDownloadFileNames: uploadDownloadFiles);
    }

    /// <summary>
    /// Builds the project store model. The directory of the project file becomes projectPath, and
    /// every component's file names are stored relative to it. The Some/Map/Unwrap chain only gives
    /// the lambda access to that path.
    /// </summary>
    internal static ProjectStoreModel To(Application.Domain.ProjectSnapshot snapshot)
    {
        return Prelude.Some(snapshot.MetaData.FileName.GetFilePath())
                       .Map(projectPath =>
                       {
                           var projectUniqueId = snapshot.UniqueId;

                           // A device is turned into one DeviceStoreModel. When the snapshot has
                           // no device, the None branch yields null for deviceStoreModel.
                           var deviceStoreModel = snapshot.Device.Match(device =>
                                                      {
                                                          // The device's own component entry has a null target
                                                          // id and no children. Its sub-parts go into separate
                                                          // fields instead: communications and programs
                                                          // default to empty lists when absent, and the task
                                                          // manager defaults to null. Only the first target
                                                          // root component id and the first device target
                                                          // version are stored.
                                                          return DeviceStoreModel.From(
                                                              ComponentStoreModel.From(targetComponentId: null,
                                                                  fileNames: device.FileNames
                                                                                   .GetRelativeFileNames(projectPath),
                                                                  pluginUrn: device.Content.PluginUrn,
                                                                  children: FList
                                                                      .CreateRange<ComponentStoreModel>()),
                                                              targetUniqueId: snapshot.TargetRootComponentIds.Head,
                                                              targetVersion: snapshot.MetaData.DeviceTargetVersions.Head,
                                                              modificationName: device.Content.DisplayName,
                                                              communications: device.CommunicationComponent.Map(
                                                                  port =>
                                                                  {
                                                                      // The mapped value is itself optional, and
                                                                      // ExtractCommunications returns an empty list when
                                                                      // it is absent.
                                                                      return ExtractCommunications(port,
                                                                          projectPath);
                                                                  })
                                                                                    .GetOrElse(() => FList
                                                                                        .CreateRange<ComponentStoreModel>()),
                                                              taskManager: device.TaskManagerComponent.Map(
                                                                                     taskManagerSnapshot =>
                                                                                         ComponentStoreModel.From(null,
                                                                                             taskManagerSnapshot.FileNames
                                                                                                 .GetRelativeFileNames(
                                                                                                     projectPath),
                                                                                             taskManagerSnapshot.Content
                                                                                                 .PluginUrn,
                                                                                             ExtractTasks(
                                                                                                 taskManagerSnapshot,
                                                                                                 projectPath)))
                                                                                 .GetOrElse(() => null),
                                                              programs: device.PouComponent
                                                                              .Map(pou =>
                                                                                  ExtractPouComponents(pou,
                                                                                      projectPath))
                                                                              .GetOrElse(() => FList
                                                                                  .CreateRange<PouComponentStoreModel>()),
                                                              connectionSettings: Prelude.Some(device.ConnectionSettings)
                                                                                        .Map(s =>
                                                                                            ComponentStoreModel.From(
                                                                                                null,
                                                                                                s.FileNames
                                                                                                 .GetRelativeFileNames(
                                                                                                     projectPath),
                                                                                                s.Content.PluginUrn,
                                                                                            FList
                                                                                                .CreateRange<ComponentStoreModel
                                                                                                >()))
                                                                                        .Unwrap());
                                                      },
                                                      () => { return null; });

                           // The project is stored with a one-element device list built from the
                           // device model above.
                           return ProjectStoreModel.From(projectUniqueId,
                               FList.CreateRange(deviceStoreModel));
                       })
                       .Unwrap();
    }

    /// <summary>
    /// Follows the communications component's port. Each connected Modbus slave is stored with its
    /// communication interfaces as children, and each connected Modbus master is stored with its
    /// slave devices as children. Components of any other type are dropped because Choose skips the
    /// None case. A missing communications component gives an empty list, while a component present
    /// without a port throws InvalidOperationException from GetConnectedComponents.
    /// </summary>
    private static FList<ComponentStoreModel> ExtractCommunications(Option<Application.Domain.CommunicationsComponentSnapshot> communicationSnapshot,
        string projectPath)
    {
        return communicationSnapshot.Map(communication => communication.Port)
                                    .Map(port => GetConnectedComponents(port)
                                        .Choose<Application.Domain.NewProjectComponentSnapshot, ComponentStoreModel>(snapshot =>
                                        snapshot switch
                                        {
                                            Application.Domain.ModbusSlaveComponentSnapshot modbusSlaveSnapshot =>
                                                ComponentStoreModel.From(
                                                    modbusSlaveSnapshot.TargetComponentId,
                                                    modbusSlaveSnapshot.FileNames.GetRelativeFileNames(projectPath),
                                                    modbusSlaveSnapshot.EditorInfo.PluginUrn,
                                                    ExtractCommunicationInterfaces(modbusSlaveSnapshot,
                                                        projectPath)),
                                            Application.Domain.ModbusMasterComponentSnapshot modbusMasterSnapshot =>
                                                ComponentStoreModel.From(
                                                    modbusMasterSnapshot.TargetComponentId,
                                                    modbusMasterSnapshot.FileNames.GetRelativeFileNames(projectPath),
                                                    modbusMasterSnapshot.Content.PluginUrn,
                                                    ExtractCommunicationSlaveComponents(modbusMasterSnapshot,
                                                        projectPath)),
                                            _ => Prelude.None
                                        }))
                                    .GetOrElse(() => FList.CreateRange<ComponentStoreModel>());
    }

    /// <summary>
    /// Third level of the communications tree. Only TCP server and UART interfaces connected to the
    /// slave's port are kept, each stored as a leaf with no children.
    /// </summary>
    private static FList<ComponentStoreModel> ExtractCommunicationInterfaces(
        Application.Domain.ModbusSlaveComponentSnapshot modbusSlaveSnapshot, string projectPath)
    {
        return GetConnectedComponents(modbusSlaveSnapshot.Port)
            .Choose<Application.Domain.NewProjectComponentSnapshot, ComponentStoreModel>(snapshot =>
            snapshot switch
            {
                Application.Domain.TcpServerInterfaceSnapshot tcpServerInterfaceSnapshot
                    => ComponentStoreModel.From(tcpServerInterfaceSnapshot.TargetComponentId,
                        tcpServerInterfaceSnapshot.FileNames.GetRelativeFileNames(projectPath),
                        tcpServerInterfaceSnapshot.EditorInfo.PluginUrn,
                        FList.CreateRange<ComponentStoreModel>()),
                Application.Domain.UartInterfaceSnapshot uartInterfaceSnapshot => ComponentStoreModel.From(
                    uartInterfaceSnapshot.TargetComponentId,
                    uartInterfaceSnapshot.FileNames.GetRelativeFileNames(projectPath),
                    uartInterfaceSnapshot.EditorInfo.PluginUrn,
                    FList.CreateRange<ComponentStoreModel>()),
                _ => Prelude.None
            });
    }

    /// <summary>
    /// AsOption&lt;T&gt; acts as a type filter here. Connected components that are not Modbus slave
    /// devices yield None and are skipped, and matching ones become leaf store models.
    /// </summary>
    private static FList<ComponentStoreModel> ExtractCommunicationSlaveComponents(
        Application.Domain.ModbusMasterComponentSnapshot modbusMasterSnapshot, string projectPath)
    {
        return GetConnectedComponents(modbusMasterSnapshot.Port)
              .Choose(snapshot =>
                   snapshot.AsOption<Application.Domain.ModbusSlaveDeviceComponentSnapshot>().Map(modbusSlaveDeviceSnapshot =>
                       ComponentStoreModel.From(modbusSlaveDeviceSnapshot.TargetComponentId,
                           modbusSlaveDeviceSnapshot.FileNames.GetRelativeFileNames(projectPath),
                           modbusSlaveDeviceSnapshot.Content.PluginUrn,
                           FList.CreateRange<ComponentStoreModel>())));
    }

    /// <summary>
    /// Collects the components on the task manager's TaskPort, keeping only task snapshots as
    /// leaves. These become the children of the task manager's stored entry.
    /// </summary>
    private static FList<ComponentStoreModel> ExtractTasks(
        Application.Domain.TaskManagerComponentSnapshot taskManagerSnapshot, string projectPath)
    {
        return GetConnectedComponents(taskManagerSnapshot.TaskPort).Choose(snapshot =>
            snapshot.AsOption<Application.Domain.TaskComponentSnapshot>().Map(taskSnapshot =>
                ComponentStoreModel.From(taskSnapshot.TargetComponentId,
                    taskSnapshot.FileNames.GetRelativeFileNames(projectPath),
                    taskSnapshot.Content.PluginUrn,
                    FList.CreateRange<ComponentStoreModel>())));
    }

    /// <summary>
    /// Stores every program, function and function block connected to the POU port, tagged with its
    /// POU kind. FromPouComponentStoreModel maps that tag back: a FunctionBlockComponentSnapshot is
    /// written as StoreModels.PouType.FunctionBlock and read as the boundary FunctionBlock. Other
    /// snapshot types are left out.
    /// </summary>
    private static FList<PouComponentStoreModel> ExtractPouComponents(
        Application.Domain.PouComponentSnapshot pou, string projectPath)
    {
        return GetConnectedComponents(pou.PouPort)
            .Choose<Application.Domain.NewProjectComponentSnapshot, PouComponentStoreModel>(snapshot =>
            snapshot switch
            {
                Application.Domain.ProgramComponentSnapshot programSnapshot
                    => PouComponentStoreModel.From(programSnapshot.TargetComponentId,
                        programSnapshot.FileNames.GetRelativeFileNames(projectPath),
                        programSnapshot.EditorInfo.PluginUrn,
                        FList.CreateRange<ComponentStoreModel>(), StoreModels.PouType.Program),
                Application.Domain.FunctionComponentSnapshot functionSnapshot => PouComponentStoreModel.From(
                    functionSnapshot.TargetComponentId,
                    functionSnapshot.FileNames.GetRelativeFileNames(projectPath),
                    functionSnapshot.Content.PluginUrn,
                    FList.CreateRange<ComponentStoreModel>(),
                    StoreModels.PouType.Function),
                Application.Domain.FunctionBlockComponentSnapshot functionBlockSnapshot =>
                    PouComponentStoreModel.From(functionBlockSnapshot.TargetComponentId,
                        functionBlockSnapshot.FileNames.GetRelativeFileNames(projectPath),
                        functionBlockSnapshot.Content.PluginUrn,
                        FList.CreateRange<ComponentStoreModel>(),
                        StoreModels.PouType.FunctionBlock),
                _ => Prelude.None
            });
    }

    /// <summary>
    /// Central graph step for all Extract methods. A var port yields all of its connected
    /// components. A slot port yields one element, or an empty list when its ConnectedComponent is
    /// null, so callers store no children. A null inner port also gives an empty list, an
    /// unrecognised port type throws NotSupportedException, and an absent option throws
    /// InvalidOperationException.
    /// </summary>
    private static FList<Application.Domain.NewProjectComponentSnapshot> GetConnectedComponents(
        Option<Application.Domain.ProjectComponentPortSnapshot> portSnapshot)
    {
        return portSnapshot.Match(port =>
            {
                return port.Port switch
                {
                    Application.Domain.VarPortSnapshot<Application.Domain.Project.NewProjectComponent,
                        Application.Domain.NewProjectComponentSnapshot> varPort => varPort.ConnectedComponents,
                    Application.Domain.SlotPortSnapshot<Application.Domain.Project.NewProjectComponent,
                        Application.Domain.NewProjectComponentSnapshot> slotPort => slotPort.ConnectedComponent != null
                        ? FList.CreateRange(slotPort.ConnectedComponent)
                        : FList
                            .CreateRange<Application.Domain.NewProjectComponentSnapshot>(),
                    null => FList.CreateRange<Application.Domain.NewProjectComponentSnapshot>(),
                    _ => throw new NotSupportedException()
                };
            },
            () => throw new InvalidOperationException());
    }

    /// <summary>
    /// Tags the full project-writing file list with FullLoadKey, which From(DeviceTargetStoreModel)
    /// looks up when reading.
    /// </summary>
    private static StoreModels.FileNamesStoreModel To(Application.Domain.DeviceTarget.FileNamesForProjectWriting
        fileNames)
    {
        return new StoreModels.FileNamesStoreModel()
        {
            Id = FullLoadKey,
            Files = fileNames.GetFileNames()
        };
    }

    /// <summary>
    /// Stores the single hot-reload file name as a one-element array. When reading,
    /// From(DeviceTargetStoreModel) extracts it with SingleOrDefault and requires exactly this one
    /// file.
    /// </summary>
    private static StoreModels.FileNamesStoreModel To(Application.Domain.DeviceTarget.HotReloadFileName fileNames)
    {
        return new StoreModels.FileNamesStoreModel()
        {
            Id = HotReloadKey,
            Files = new[] { fileNames.FileName.Value }.ToImmutableArray()
        };
    }


    /// <summary>
    /// Converts a component parsed from a target description into its device-target store model.
    /// The parsed Editor value becomes EditorPluginName, and each connector goes through the
    /// From(Connector) overload below.
    /// </summary>
    internal static StoreModels.DeviceTarget.ComponentStoreModel From(TargetParser.Component component)
    {
        return new StoreModels.DeviceTarget.ComponentStoreModel
        {
            Id = component.Id,
            Name = component.Name,
            DisplayName = component.DisplayName,
            EditorPluginName = component.Editor,
            Groups = component.Groups,
            Connectors = component.Connectors.Select(From).ToImmutableList()
        };
    }

    /// <summary>
    /// Connector types are compared after ToUpperInvariant, so "slot", "Slot" and "SLOT" all map to
    /// a slot connector, and unknown types throw NotSupportedException. A missing AllowEmpty
    /// defaults to "true". Any text bool.Parse cannot read, anything other than true or false in
    /// any letter case, throws FormatException. Only var connectors carry a calculation strategy,
    /// and fix connectors carry just their id and default component.
    /// </summary>
    private static StoreModels.DeviceTarget.Connectors.BaseConnectorStoreModel From(TargetParser.Connector connector)
    {
        return connector.Type.ToUpperInvariant() switch
        {
            "FIX" => new StoreModels.DeviceTarget.Connectors.FixConnectorStoreModel
            {
                ConnectedByDefaultComponentId = connector.ConnectedByDefaultComponentId,
                ConnectorId = connector.VisualId,
            },
            "SLOT" => new StoreModels.DeviceTarget.Connectors.SlotConnectorStoreModel
            {
                ConnectedByDefaultComponentId = connector.ConnectedByDefaultComponentId,
                ConnectorId = connector.VisualId,
                DisplayName = connector.DisplayName,
                AllowEmpty = bool.Parse(connector.AllowEmpty ?? "true"),
                ConnectionsGroup = connector.ConnectionsGroup,
            },
            "VAR" => new StoreModels.DeviceTarget.Connectors.VarConnectorStoreModel
            {
                ConnectedByDefaultComponentId = connector.ConnectedByDefaultComponentId,
                ConnectorId = connector.VisualId,
                DisplayName = connector.DisplayName,
                AllowEmpty = bool.Parse(connector.AllowEmpty ?? "true"),
                ConnectionsGroup = connector.ConnectionsGroup,
                CalculationStrategy = connector.CalculationStrategy is null ? null : From(connector.CalculationStrategy),
            },
            _ => throw new NotSupportedException()
        };
    }

    /// <summary>
    /// Strategy types are matched case-insensitively in the same way, and unknown types throw
    /// NotSupportedException. MaxCount text is parsed with int.Parse, so "8" becomes 8 and
    /// non-numeric text throws. Only the size strategy also carries the input/output strategy.
    /// </summary>
    private static StoreModels.DeviceTarget.Connectors.BaseCalculationStrategyStoreModel From(
        TargetParser.CalculationStrategy calculationStrategy)
    {
        return calculationStrategy.Type
            .ToUpperInvariant() switch
            {
                "SIZE" => new StoreModels.DeviceTarget.Connectors.SizeCalculationStrategyStoreModel
                {
                    MaxCount = int.Parse(calculationStrategy.MaxCount),
                    IoStrategy = calculationStrategy.InputOutputStrategy
                },
                "COUNT" => new StoreModels.DeviceTarget.Connectors.CountCalculationStrategyStoreModel
                {
                    MaxCount = int.Parse(calculationStrategy.MaxCount)
                },
                _ => throw new NotSupportedException()
            };
    }

    /// <summary>
    /// Component ids and group names are turned into hash sets, so duplicates collapse: stored ids
    /// a, a, b give a group with two ids.
    /// </summary>
    private static Application.Domain.DeviceTarget.Group From(StoreModels.GroupStoreModel storeModel)
    {
        return new Application.Domain.DeviceTarget.Group(storeModel.Name,
            storeModel.ComponentsId.ToHashSet(),
            storeModel.GroupsName.ToHashSet());
    }

    /// <summary>
    /// Splits a domain component back into the stored component and its content source. This
    /// reverses From(ComponentWithSourceStoreModel).
    /// </summary>
    private static StoreModels.DeviceTarget.ComponentWithSourceStoreModel To(
        Application.Domain.DeviceTarget.Component component) => new()
    {
        Component = StoreModels.DeviceTarget.ComponentStoreModel.From(component),
        Source = component.ContentSource
    };

    /// <summary>
    /// Flattens the two dictionaries into arrays of connector entries. Connectable components are
    /// stored by Id only, and From(ModificationStoreModel, components) later resolves them back to
    /// full components.
    /// </summary>
    private static StoreModels.DeviceTarget.Modification.ModificationStoreModel To(
        Application.Domain.DeviceTarget.Modification modification)
    {
        var connectedComponents = modification.ConnectedComponents.Select(pair =>
            new StoreModels.DeviceTarget.Modification.ConnectedComponentStoreModel
            {
                ConnectorId = pair.Key,
                ComponentId = pair.Value
            });

        var connectableComponents = modification.ConnectableComponents.Select(pair =>
            new StoreModels.DeviceTarget.Modification.ConnectableComponentStoreModel
            {
                ConnectorId = pair.Key,
                ComponentIds = pair.Value.Select(c => c.Id).ToImmutableArray()
            });

        return new StoreModels.DeviceTarget.Modification.ModificationStoreModel
        {
            Name = modification.Name,
            Description = modification.Description,
            ConnectedComponents = connectedComponents.ToImmutableArray(),
            ConnectableComponents = connectableComponents.ToImmutableArray()
        };
    }

    /// <summary>
    /// Rebuilds the modification's dictionaries. ToImmutableDictionary throws on a repeated
    /// connector id. Every connectable id must match exactly one component in the given list by
    /// ordinal comparison: no match throws through ??, and two matches make SingleOrDefault throw.
    /// </summary>
    private static Application.Domain.DeviceTarget.Modification From(
        StoreModels.DeviceTarget.Modification.ModificationStoreModel storeModel,
        FList<Application.Domain.DeviceTarget.Component> components)
    {
        var connectedComponents = storeModel.ConnectedComponents
                                            .Select(cc => new KeyValuePair<string, string>(cc.ConnectorId,
                                                cc.ComponentId))
                                            .ToImmutableDictionary(pair => pair.Key, pair => pair.Value);
        var connectableComponents = storeModel.ConnectableComponents
                                              .Select(cc =>
                                              {
                                                  var connectorId = cc.ConnectorId;
                                                  var componentsForConnector = cc.ComponentIds
                                                                              .Select(componentId =>
                                                                                   components.SingleOrDefault(
                                                                                           c => string.Equals(
                                                                                               c.Id,
                                                                                               componentId)) ??
                                                                                       throw new
                                                                                           InvalidOperationException())
                                                                              .ToImmutableArray();

                                                return new KeyValuePair<string,
                                                    ImmutableArray<Application.Domain.DeviceTarget.Component>>(
                                                    connectorId, componentsForConnector);
                                            })
                                              .ToImmutableDictionary(pair => pair.Key, pair => pair.Value);
        return new Application.Domain.DeviceTarget.Modification(Name: storeModel.Name,
            Description: storeModel.Description,
            ConnectedComponents: connectedComponents,
            ConnectableComponents: connectableComponents);
    }

    /// <summary>
    /// Reverse of From(GroupStoreModel). The group's id and name collections are copied into the
    /// lists the store model expects.
    /// </summary>
    private static StoreModels.GroupStoreModel From(Application.Domain.DeviceTarget.Group g)
    {
        var componentIds = g.ComponentIds.ToArray();
        var groupNames = g.GroupNames.ToArray();
        return new StoreModels.GroupStoreModel(g.Name,
            FList.CreateRange(componentIds), FList.CreateRange(groupNames));
    }

    /// <summary>
    /// Copies the stored metadata fields positionally into the domain Metadata.
    /// </summary>
    private static Application.Domain.DeviceTarget.Metadata From(StoreModels.DeviceTarget.MetadataStoreModel storeModel)
    {
        return new Application.Domain.DeviceTarget.Metadata(storeModel.UniqueId, storeModel.DisplayName,
            storeModel.Producer, storeModel.Version);
    }

    /// <summary>
    /// Reverse of From(MetadataStoreModel): the domain TargetUniqueId is written to the store
    /// model's UniqueId field.
    /// </summary>
    private static StoreModels.DeviceTarget.MetadataStoreModel To(Application.Domain.DeviceTarget.Metadata metadata)
    {
        return new StoreModels.DeviceTarget.MetadataStoreModel()
        {
            UniqueId = metadata.TargetUniqueId,
            DisplayName = metadata.DisplayName,
            Producer = metadata.Producer,
            Version = metadata.Version
        };
    }
}
