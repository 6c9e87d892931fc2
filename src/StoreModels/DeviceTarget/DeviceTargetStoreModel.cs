/*
 * Holds everything read from one device target: metadata, components with their sources, groups,
 * visual connectors, modifications and upload file lists, plus an optional file name. Every
 * property is get-only and is set once, by the constructor.
 */
using FunctionalProgramming;
using ProjectTree.Application.Domain.DeviceTarget;
using ProjectTree.DAL.StoreModels.DeviceTarget.Modification;
using ProjectTree.DAL.StoreModels.DeviceTarget.VisualConnectors;

namespace ProjectTree.DAL.StoreModels.DeviceTarget;

internal sealed class DeviceTargetStoreModel
{
    internal MetadataStoreModel Metadata { get; }

    public FList<ComponentWithSourceStoreModel> Components { get; }
    public string? FileName { get; }
    internal FList<GroupStoreModel> Groups { get; }
    internal FList<BaseVisualConnectorStoreModel> VisualConnectors { get; }
    internal FList<ModificationStoreModel> Modifications { get; }
    internal UploadDownloadFilesStoreModel UploadDownloadFiles { get; }

    /// <summary>
    /// The parameters are stored as given, without validation. uploadDownloadFileNames becomes
    /// UploadDownloadFiles, and the assignments follow a different order than the parameters, which
    /// has no effect.
    /// </summary>
    public DeviceTargetStoreModel(MetadataStoreModel metadata, FList<ComponentWithSourceStoreModel> components,
        string? fileName, FList<GroupStoreModel> groups, FList<BaseVisualConnectorStoreModel> visualConnectors,
        FList<ModificationStoreModel> modifications, UploadDownloadFilesStoreModel uploadDownloadFileNames)
    {
        Metadata = metadata;
        Components = components;
        FileName = fileName;
        Modifications = modifications;
        UploadDownloadFiles = uploadDownloadFileNames;
        Groups = groups;
        VisualConnectors = visualConnectors;
    }
}
