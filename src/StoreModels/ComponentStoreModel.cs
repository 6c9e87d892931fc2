/*
 * Stored project tree node holding a target component id, its file names, an editor plugin name
 * and child nodes of the same type, which forms a recursive tree.
 */
using FunctionalProgramming;
using UniformResourceName;

namespace ProjectTree.DAL.StoreModels;

public class ComponentStoreModel
{
    public string? TargetComponentId { get; init; }

    public FList<string> FileNames { get; init; }
    
    public string? EditorPluginName { get; init; }

    public FList<ComponentStoreModel> Children { get; init; }

    /// <summary>
    /// The plugin URN is kept as its ToString text; the other arguments are stored unchanged.
    /// </summary>
    internal static ComponentStoreModel From(string targetComponentId, FList<string> fileNames, 
        Urn pluginUrn, FList<ComponentStoreModel> children) => new()
        {
            TargetComponentId = targetComponentId,
            EditorPluginName = pluginUrn.ToString(),
            FileNames = fileNames,
            Children = children
        };
}
