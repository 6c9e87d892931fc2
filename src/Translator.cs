/*
 * Translates between the stored form and the domain model in both directions, for a device
 * target's description and for a project's device list. Reading a device target turns its
 * components first, because modifications look up their connectable components by id among them.
 * Reading also pulls the full-load and hot-reload file lists out of the upload entries by key.
 * Writing a project walks the component ports of the snapshot and turns each connected child into
 * a nested component store model, with file names made relative to the project file's path.
 * Component kinds that match no case are left out rather than written.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using FunctionalProgramming;
using ProjectTree.Application.BoundaryObjects;
using ProjectTree.Application.Domain;
using ProjectTree.Application.Domain.DeviceTarget;
using ProjectTree.Application.Domain.Project;
using ProjectTree.DAL.StoreModels;
using ProjectTree.DAL.StoreModels.DeviceTarget;
using ProjectTree.DAL.StoreModels.DeviceTarget.Connectors;
using ProjectTree.DAL.StoreModels.DeviceTarget.Modification;
using ProjectTree.DAL.StoreModels.DeviceTarget.VisualConnectors;
using Component = ProjectTree.Application.Domain.DeviceTarget.Component;
using ComponentStoreModel = ProjectTree.DAL.StoreModels.ComponentStoreModel;

namespace ProjectTree.DAL;

internal class Translator
{
	/// <summary>
	/// Upload entries are told apart by this id. It is written by the FileNamesForProjectWriting
	/// overload of To and matched ordinally on read.
	/// </summary>
	private static string FullLoadKey { get => "FullLoad"; }

	/// <summary>
	/// Id of the upload entry holding the single hot-reload file. Both reading and writing depend
	/// on the entry having exactly one file.
	/// </summary>
	private static string HotReloadKey { get => "HotReload"; }

	/// <summary>
	/// Recurses through Children. A null Children becomes an empty list, so leaf nodes may omit it.
	/// </summary>
	internal static DeserializedProjectComponentData FromComponentStoreModel(ComponentStoreModel s) =>
		new DeserializedProjectComponentData(
			s.TargetComponentId,
			s.FileNames,
			s.EditorPluginName,
			s.Children?.Select(FromComponentStoreModel) ?? FList<DeserializedProjectComponentData>.Empty
		);

	/// <summary>
	/// A missing ConnectionSettings is replaced by a default component: no target id, no files, the
	/// ConnectionSettingsComponent plugin URN, and no children. That way the device always carries
	/// connection settings.
	/// </summary>
	internal static DeserializedDeviceData From(DeviceStoreModel model) =>
		new(
			FromComponentStoreModel(model.Component),
			model.TargetUniqueId,
			model.TargetVersion,
			model.ModificationName,
			[.. model.Communications.Select(FromComponentStoreModel)],
			model.TaskManager.AsOption().Map(FromComponentStoreModel).Unwrap(),
			[.. model.Programs.Select(FromComponentStoreModel)],
			model.ConnectionSettings
				.AsOption()
				.Match(
					FromComponentStoreModel,
					() => new DeserializedProjectComponentData(null, FList<string>.Empty, ConnectionSettingsComponent.PluginUrn.ToString(), [])
				)
		);

	internal static DeserializedConfiguratorDeviceData From(
		ConfiguratorDeviceStoreModel model
	)
	{
		var fileNames = model.FileNames;

		// EditorName must parse as a URN, otherwise InvalidOperationException is thrown.
		var pluginUrn = UniformResourceName.Urn.TryParse(
			model.EditorName,
			out var editorName
		)
			? editorName
			: throw new InvalidOperationException();

		return new(fileNames, pluginUrn);
	}

	internal static DeviceTarget From(DeviceTargetStoreModel storeModel)
	{
		var components = storeModel.Components.Select(From).ToFList();
		var metadata = From(storeModel.Metadata);
		// Exactly one FullLoad entry must exist. If it is absent the ?? throws, and
		// SingleOrDefault throws if there are two.
		var uploadFilesForFullLoad =
			storeModel.UploadDownloadFiles.Upload.SingleOrDefault(filenames =>
				string.Equals(filenames.Id, FullLoadKey))
			?? throw new InvalidOperationException();
		// The HotReload entry must exist and list exactly one file. A missing entry or an empty
		// file list yields null, and more than one file makes SingleOrDefault throw.
		var uploadFileName = storeModel.UploadDownloadFiles.Upload
			.SingleOrDefault(filenames => string.Equals(filenames.Id, HotReloadKey))?
			.Files.SingleOrDefault();
		if(uploadFileName == null) throw new InvalidOperationException();
		// Each modification needs the already translated components, so that it can resolve its
		// connectable component ids.
		var modifications = storeModel.Modifications
			.Select(
				m => From(m, components)
			)
			.ToArray()
			.ToFList();
		// OfType drops null entries before each connector is translated.
		var visualConnectors = storeModel.VisualConnectors
			.OfType<BaseVisualConnectorStoreModel>()
			.Select(ConnectorTranslator.From)
			.ToArray()
			.ToFList();
		var groups = storeModel.Groups.Select(From).ToArray().ToFList();

		return new DeviceTarget(
			metadata,
			components,
			storeModel.FileName,
			groups,
			visualConnectors,
			modifications,
			new FileNamesForProjectWriting(uploadFilesForFullLoad.Files),
			new HotReloadFileName(uploadFileName));
	}

	internal static Component From(ComponentWithSourceStoreModel s) =>
		new(
			s.Component.Id,
			s.Component.Name,
			s.Component.Groups,
			s.Component.DisplayName,
			s.Component.Description,
			[.. s.Component.Connectors.Select(ConnectorTranslator.From).ToArray()],
			s.Component.EditorPluginName,
			s.Source
		);

	/// <summary>
	/// The upload list is always written as the full-load entry followed by the hot-reload entry.
	/// Those are the two ids that From(DeviceTargetStoreModel) looks up.
	/// </summary>
	internal static DeviceTargetStoreModel To(DeviceTargetSnapshot snapshot) =>
		new DeviceTargetStoreModel(
			To(snapshot.Metadata),
			snapshot.Components
				.Select(To)
				.ToArray()
				.ToFList(),
			snapshot.FileName,
			snapshot.Groups
				.Select(From)
				.ToArray()
				.ToFList(),
			snapshot.VisualConnectors
				.Select(ConnectorTranslator.To)
				.ToArray()
				.ToFList(),
			snapshot.Modifications
				.Select(To)
				.ToArray()
				.ToFList(),
			new()
			{
				Upload =
				[
					To(snapshot.ProjectWritingFileNames),
					To(snapshot.HotReloadFileName)
				]
			});

	/// <summary>
	/// Every file name is made relative to the project file's path. The device list starts empty.
	/// The main device is put first when the snapshot has one, and then the configurator devices
	/// are added after it in their order. The root component id and the target version stored for
	/// the device are the first entries of TargetRootComponentIds and DeviceTargetVersions.
	/// </summary>
	internal static ProjectStoreModel To(ProjectSnapshot snapshot) =>
		Prelude.Some(snapshot.MetaData.FileName.GetFilePath()).Map(projectPath =>
		ProjectStoreModel.From(
			snapshot.UniqueId,
			snapshot.MetaData.Authors,
			Prelude.Some(FList<BaseDeviceStoreModel>.Empty)
				.Bind<FList<BaseDeviceStoreModel>>(list => snapshot.Device.Map(device =>
						DeviceStoreModel.From(
							ComponentStoreModel.From(
								null,
								device.FileNames.GetRelativeFileNames(projectPath),
								device.Content.PluginUrn,
								[]
							),
							snapshot.TargetRootComponentIds.Head,
							snapshot.MetaData.DeviceTargetVersions.Head,
							device.ModificationId,
							device.CommunicationComponent.Map(communication => ExtractCommunications(communication, projectPath)).GetOrElse(() => []),
							device.TaskManagerComponent.Map(taskManagerSnapshot =>
								ComponentStoreModel.From(
									null,
									taskManagerSnapshot.FileNames.GetRelativeFileNames(projectPath),
									taskManagerSnapshot.Content.PluginUrn,
									ExtractTasks(taskManagerSnapshot, projectPath)
								)
							).GetOrElse(() => null),
							device.PouComponent.Map(pou => ExtractPouComponents(pou, projectPath)).GetOrElse(() => []),
							Prelude.Some(device.ConnectionSettings).Map(s => ComponentStoreModel.From(
								null,
								s.FileNames.GetRelativeFileNames(projectPath),
								s.Content.PluginUrn,
								[]
							)).Unwrap()
						)).Map(list.AddFirst)
					.OrElse(list))
				.Bind<FList<BaseDeviceStoreModel>>(list =>
					Prelude.Some(snapshot.ConfiguratorDevices
						.Select(device =>
							ConfiguratorDeviceStoreModel.From(
								device.Urn.ToString(),
								device.FileNames.GetRelativeFileNames(projectPath)
							))
					).Map(list.AddRangeLast<ConfiguratorDeviceStoreModel>))
				.Unwrap(),
			snapshot.MetaData.LastEditedWithIdeVersion,
			snapshot.MetaData.CreatedWithIdeVersion
		)).Unwrap();

	/// <summary>
	/// Walks the communications port. A Modbus slave takes its interfaces as children, and a TCP or
	/// serial master takes its slaves. So at most two levels are stored below the device. If there
	/// is no communications component the result is an empty list. A present component whose port
	/// option is empty makes GetConnectedComponents throw.
	/// </summary>
	private static FList<ComponentStoreModel> ExtractCommunications(Option<CommunicationsComponentSnapshot> communicationSnapshot, string projectPath) =>
		communicationSnapshot
			.Map(communication => communication.Port)
			.Map(port =>
				GetConnectedComponents(port)
					.Choose(snapshot => snapshot switch
					{
						ModbusSlaveComponentSnapshot modbusSlaveSnapshot => ComponentStoreModel.From(
							modbusSlaveSnapshot.TargetComponentId,
							modbusSlaveSnapshot.FileNames.GetRelativeFileNames(projectPath),
							modbusSlaveSnapshot.EditorInfo.PluginUrn,
							ExtractCommunicationInterfaces(modbusSlaveSnapshot, projectPath)
						),
						TcpMasterComponentSnapshot tcpMasterSnapshot => ComponentStoreModel
							.From(
								tcpMasterSnapshot.TargetComponentId,
								tcpMasterSnapshot.FileNames.GetRelativeFileNames(projectPath),
								tcpMasterSnapshot.Content.PluginUrn,
								ExtractCommunicationSlaveComponents(tcpMasterSnapshot, projectPath)
							),
						SerialMasterComponentSnapshot serialMasterSnapshot => ComponentStoreModel
							.From(
								serialMasterSnapshot.TargetComponentId,
								serialMasterSnapshot.FileNames.GetRelativeFileNames(projectPath),
								serialMasterSnapshot.Content.PluginUrn,
								ExtractCommunicationSlaveComponents(serialMasterSnapshot, projectPath)
							),
						_ => (Option<ComponentStoreModel>)Prelude.None
					}))
			.GetOrElse(() => []);

	/// <summary>
	/// Only TCP server and UART interfaces on the Modbus slave's port are kept, as childless
	/// entries. Any other kind is dropped by Choose.
	/// </summary>
	private static FList<ComponentStoreModel> ExtractCommunicationInterfaces(ModbusSlaveComponentSnapshot modbusSlaveSnapshot, string projectPath) =>
		GetConnectedComponents(modbusSlaveSnapshot.Port)
			.Choose(snapshot => snapshot switch
			{
				TcpServerInterfaceSnapshot tcpServerInterfaceSnapshot => ComponentStoreModel
					.From(
						tcpServerInterfaceSnapshot.TargetComponentId,
						tcpServerInterfaceSnapshot.FileNames.GetRelativeFileNames(projectPath),
						tcpServerInterfaceSnapshot.EditorInfo.PluginUrn,
						[]
					),
				UartInterfaceSnapshot uartInterfaceSnapshot => ComponentStoreModel
					.From(
						uartInterfaceSnapshot.TargetComponentId,
						uartInterfaceSnapshot.FileNames.GetRelativeFileNames(projectPath),
						uartInterfaceSnapshot.EditorInfo.PluginUrn,
						[]
					),
				_ => (Option<ComponentStoreModel>)Prelude.None
			});

	/// <summary>
	/// AsOption filters by type, so only TCP slave components connected to the master's port are
	/// kept.
	/// </summary>
	private static FList<ComponentStoreModel> ExtractCommunicationSlaveComponents(TcpMasterComponentSnapshot tcpMasterSnapshot, string projectPath) =>
		GetConnectedComponents(tcpMasterSnapshot.Port)
			.Choose(snapshot => snapshot
				.AsOption<TcpSlaveComponentSnapshot>()
				.Map(slaveDeviceSnapshot => ComponentStoreModel
					.From(
						slaveDeviceSnapshot.TargetComponentId,
						slaveDeviceSnapshot.FileNames.GetRelativeFileNames(projectPath),
						slaveDeviceSnapshot.Content.PluginUrn,
						[]
					)));

	/// <summary>
	/// A serial master can have several ports. The connected slaves and UART interfaces of each
	/// port are flattened in port order.
	/// </summary>
	private static FList<ComponentStoreModel> ExtractCommunicationSlaveComponents(SerialMasterComponentSnapshot serialMasterSnapshot, string projectPath) =>
		serialMasterSnapshot.Ports.SelectMany(port =>
			GetConnectedComponents(port)
				.Choose(snapshot => snapshot switch
				{
					SerialSlaveComponentSnapshot serialSlaveSnapshot =>
						ComponentStoreModel
							.From(
								serialSlaveSnapshot.TargetComponentId,
								serialSlaveSnapshot.FileNames.GetRelativeFileNames(projectPath),
								serialSlaveSnapshot.EditorInfo.PluginUrn,
								[]
							),
					SerialUartInterfaceSnapshot uartInterfaceSnapshot =>
						ComponentStoreModel
							.From(
								uartInterfaceSnapshot.TargetComponentId,
								uartInterfaceSnapshot.FileNames.GetRelativeFileNames(projectPath),
								uartInterfaceSnapshot.EditorInfo.PluginUrn,
								[]
							),
					_ => (Option<ComponentStoreModel>)Prelude.None
				}));

	/// <summary>
	/// Only task components on the task port are kept, each as an entry without children.
	/// </summary>
	private static FList<ComponentStoreModel> ExtractTasks(TaskManagerComponentSnapshot taskManagerSnapshot, string projectPath) =>
		GetConnectedComponents(taskManagerSnapshot.TaskPort)
			.Choose(snapshot => snapshot
				.AsOption<TaskComponentSnapshot>()
				.Map(taskSnapshot => ComponentStoreModel
					.From(
						taskSnapshot.TargetComponentId,
						taskSnapshot.FileNames.GetRelativeFileNames(projectPath),
						taskSnapshot.Content.PluginUrn,
						[]))
				);

	/// <summary>
	/// Programs, functions and function blocks are stored flat, without children. Programs take
	/// their plugin URN from EditorInfo, while functions and function blocks take it from Content.
	/// </summary>
	private static FList<ComponentStoreModel> ExtractPouComponents(
		PouComponentSnapshot pou,
		string projectPath) =>
		GetConnectedComponents(pou.PouPort)
			.Choose(snapshot => snapshot switch
			{
				ProgramComponentSnapshot program => ComponentStoreModel
					.From(
						program.TargetComponentId,
						program.FileNames.GetRelativeFileNames(projectPath),
						program.EditorInfo.PluginUrn,
						[]
					),
				FunctionComponentSnapshot function => ComponentStoreModel
					.From(
						function.TargetComponentId,
						function.FileNames.GetRelativeFileNames(projectPath),
						function.Content.PluginUrn,
						[]
					),
				FunctionBlockComponentSnapshot functionBlock => ComponentStoreModel
					.From(
						functionBlock.TargetComponentId,
						functionBlock.FileNames.GetRelativeFileNames(projectPath),
						functionBlock.Content.PluginUrn,
						[]
					),
				_ => (Option<ComponentStoreModel>)Prelude.None
			});

	/// <summary>
	/// A var port gives all its connected components, and a slot port gives zero or one. A port
	/// object that is null gives an empty list. Any other port kind throws NotSupportedException.
	/// An empty port option throws InvalidOperationException, so callers must pass a port that
	/// exists.
	/// </summary>
	private static FList<NewProjectComponentSnapshot> GetConnectedComponents(Option<ProjectComponentPortSnapshot> portSnapshot) =>
		portSnapshot.Match<FList<NewProjectComponentSnapshot>>(
			port => port.Port switch
			{
				VarPortSnapshot<NewProjectComponent, NewProjectComponentSnapshot> varPortSnapshot =>
					varPortSnapshot.ConnectedComponents,
				SlotPortSnapshot<NewProjectComponent, NewProjectComponentSnapshot> slotPortSnapshot =>
					slotPortSnapshot.ConnectedComponent is { } connectedComponent ? [connectedComponent] : [],
				null => [],
				_ => throw new NotSupportedException()
			},
			() => throw new InvalidOperationException()
		);

	private static FileNamesStoreModel To(FileNamesForProjectWriting fileNames)
	{
		return new FileNamesStoreModel() {
			Id = FullLoadKey,
			Files = fileNames.GetFileNames()
		};
	}

	/// <summary>
	/// Wraps the single hot-reload file in a one-item list, matching the read side's demand for
	/// exactly one file.
	/// </summary>
	private static FileNamesStoreModel To(HotReloadFileName fileNames)
	{
		return new FileNamesStoreModel() {
			Id = HotReloadKey,
			Files = [
				fileNames.FileName.Value
			]
		};
	}

	/// <summary>
	/// Builds a device-target component from a parsed target description. Its connectors are
	/// translated by type through the connector overload of From.
	/// </summary>
	internal static StoreModels.DeviceTarget.ComponentStoreModel From(TargetParser.Component component)
	{
		return new StoreModels.DeviceTarget.ComponentStoreModel() {
			Id = component.Id,
			Name = component.Name,
			DisplayName = component.DisplayName,
			EditorPluginName = component.Editor,
			Groups = component.Groups,
			Connectors = component.Connectors
				.Select(From)
				.ToArray()
				.ToImmutableList()
		};
	}

	private static BaseConnectorStoreModel From(TargetParser.Connector connector)
	{
		// The type is matched case-insensitively, so "Slot" and "SLOT" both take the slot case. An
		// unknown type throws NotSupportedException.
		return connector.Type.ToUpperInvariant() switch
		{
			"FIX" => new FixConnectorStoreModel() {
				ConnectedByDefaultComponentId = connector.ConnectedByDefaultComponentId, ConnectorId = connector.VisualId
			},
			"SLOT" => new SlotConnectorStoreModel() {
				ConnectedByDefaultComponentId = connector.ConnectedByDefaultComponentId,
				ConnectorId = connector.VisualId,
				DisplayName = connector.DisplayName,
				AllowEmpty = bool.Parse(connector.AllowEmpty),
				ConnectionsGroup = connector.ConnectionsGroup,
			},
			"VAR" => new VarConnectorStoreModel() {
				ConnectedByDefaultComponentId = connector.ConnectedByDefaultComponentId,
				ConnectorId = connector.VisualId,
				DisplayName = connector.DisplayName,
				AllowEmpty = bool.Parse(connector.AllowEmpty ?? "true"),
				ConnectionsGroup = connector.ConnectionsGroup,
				CalculationStrategy = From(connector.CalculationStrategy)
			},
			_ => throw new NotSupportedException()
		};
	}

	/// <summary>
	/// MaxCount must be an integer string, or int.Parse throws. Only the SIZE strategy carries the
	/// input/output strategy.
	/// </summary>
	private static BaseCalculationStrategyStoreModel From(TargetParser.CalculationStrategy calculationStrategy)
	{
		return calculationStrategy.Type.ToUpperInvariant() switch
		{
			"SIZE" => new SizeCalculationStrategyStoreModel() {
				MaxCount = int.Parse(calculationStrategy.MaxCount),
				IoStrategy = calculationStrategy.InputOutputStrategy
			},
			"COUNT" => new CountCalculationStrategyStoreModel() {
				MaxCount = int.Parse(calculationStrategy.MaxCount)
			},
			_ => throw new NotSupportedException()
		};
	}

	/// <summary>
	/// Turning the ids and names into hash sets removes duplicates. For example, the component ids
	/// ["a","a","b"] become {a, b}.
	/// </summary>
	private static Group From(GroupStoreModel storeModel)
	{
		return new Group(
			storeModel.Name,
			storeModel.ComponentsId.ToHashSet(),
			storeModel.GroupsName.ToHashSet()
		);
	}

	private static ComponentWithSourceStoreModel To(Component component)
	{
		return new ComponentWithSourceStoreModel
		{
			Component = StoreModels.DeviceTarget.ComponentStoreModel.From(component),
			Source = component.ContentSource
		};
	}

	/// <summary>
	/// A DisplayName with no value is stored as null. Connectable components are stored only by
	/// their ids, and From resolves them back to components.
	/// </summary>
	private static ModificationStoreModel To(
		Modification modification)
	{
		return new ModificationStoreModel
		{
			ModificationId = modification.ModificationId,
			Description = modification.Description,
			DisplayName = modification.DisplayName.GetOrElse((string)null),
			ConnectedComponents = modification.ConnectedComponents.Select(pair =>
					new ConnectedComponentStoreModel
					{
						ConnectorId = pair.Key,
						ComponentId = pair.Value
					})
				.ToArray()
				.ToImmutableArray(),
			ConnectableComponents = modification.ConnectableComponents.Select(pair =>
					new ConnectableComponentStoreModel
					{
						ConnectorId = pair.Key,
						ComponentIds = pair.Value.Select(c => c.Id)
							.ToArray()
							.ToImmutableArray()
					})
				.ToArray()
				.ToImmutableArray()
		};
	}

	private static Modification From(
		ModificationStoreModel storeModel,
		FList<Component> components)
	{
		// ToImmutableDictionary throws if two entries share a connector id, for both connected and
		// connectable components.
		return new Modification(
			storeModel.ModificationId,
			storeModel.Description,
			storeModel.ConnectedComponents.Select(cc =>
					new KeyValuePair<string, string>(
						cc.ConnectorId,
						cc.ComponentId
					))
				.ToImmutableDictionary(
					pair => pair.Key,
					pair => pair.Value
				),
			storeModel.ConnectableComponents.Select(cc =>
					new KeyValuePair<string, ImmutableArray<Component>>(
						cc.ConnectorId,
						cc.ComponentIds.Select(componentId => components.SingleOrDefault(component => string.Equals(component.Id, componentId)) ?? throw new InvalidOperationException()).ToArray().ToImmutableArray()))
				.ToImmutableDictionary(
					pair => pair.Key,
					pair => pair.Value
				),
			storeModel.DisplayName
		);
	}

	/// <summary>
	/// The stored order of ids and names follows the order in which the sets enumerate them, not
	/// any order they were first given in.
	/// </summary>
	private static GroupStoreModel From(Group g)
	{
		return new GroupStoreModel (
			g.Name,
			[..g.ComponentIds.ToArray()],
			[..g.GroupNames.ToArray()]
		);
	}

	/// <summary>
	/// The stored UniqueId becomes the domain's target unique id, and To maps it back the same way.
	/// </summary>
	private static Metadata From(MetadataStoreModel storeModel)
	{
		return new Metadata(
			storeModel.UniqueId,
			storeModel.DisplayName,
			storeModel.Producer,
			storeModel.Version
		);
	}

	private static MetadataStoreModel To(Metadata metadata)
	{
		return new MetadataStoreModel
		{
			UniqueId = metadata.TargetUniqueId,
			DisplayName = metadata.DisplayName,
			Producer = metadata.Producer,
			Version = metadata.Version,
		};
	}
}
