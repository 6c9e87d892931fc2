/*
 * Project tree node for a POU: a component node that also records its PouType.
 */
using FunctionalProgramming;
using UniformResourceName;

namespace ProjectTree.DAL.StoreModels;

public class PouComponentStoreModel : ComponentStoreModel
{
    public PouType Type { get; init; }

    /// <summary>
    /// Works like ComponentStoreModel.From but also sets Type; the plugin URN is stored as text.
    /// </summary>
    internal static PouComponentStoreModel From(string targetComponentId, FList<string> fileNames, 
        Urn pluginUrn, FList<ComponentStoreModel> children, PouType type) => new()
        {
            TargetComponentId = targetComponentId,
            EditorPluginName = pluginUrn.ToString(),
            FileNames = fileNames,
            Children = children,
            Type = type
        };
}
