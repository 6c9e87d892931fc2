/*
 * Named group listing the component ids and nested group names it contains, read through its
 * constructor.
 */
using System.Text.Json.Serialization;
using FunctionalProgramming;

namespace ProjectTree.DAL.StoreModels;

public sealed class GroupStoreModel
{
    public string Name { get; }

    [JsonPropertyName("contain_component_ids")]
    public FList<string> ComponentsId { get; }

    [JsonPropertyName("contain_groups_names")]
    public FList<string> GroupsName { get; }

    /// <summary>
    /// The serializer binds each parameter to the property of the same name, so
    /// contain_component_ids fills componentsId.
    /// </summary>
    [JsonConstructor]
    public GroupStoreModel(string name, FList<string> componentsId, FList<string> groupsName)
    {
        Name = name;
        ComponentsId = componentsId;
        GroupsName = groupsName;
    }
}
