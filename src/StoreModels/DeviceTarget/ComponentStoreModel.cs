/*
 * Stored description of a target component, including its groups and connectors, with snake_case
 * JSON names for the display name and the editor. From fills it field by field from a domain
 * Component snapshot.
 */
using System.Collections.Immutable;
using System.Linq;
using System.Text.Json.Serialization;
using ProjectTree.Application.Domain.DeviceTarget;
using ProjectTree.DAL.StoreModels.DeviceTarget.Connectors;

namespace ProjectTree.DAL.StoreModels.DeviceTarget;

public sealed class ComponentStoreModel
{
    public string? Id { get; init; }

    public string? Name { get; init; }

    public IImmutableList<string>? Groups { get; init; }

    [JsonPropertyName("display_name")]
    public string? DisplayName { get; init; }

    public string? Description { get; init; }

    public IImmutableList<BaseConnectorStoreModel>? Connectors { get; init; }

    [JsonPropertyName("editor")]
    public string? EditorPluginName { get; init; }

    /// <summary>
    /// Groups is assigned directly. Connectors are converted one by one, in order, through
    /// ConnectorTranslator.To and collected into an immutable array, so later reads do not run the
    /// translation again.
    /// </summary>
    internal static ComponentStoreModel From(Component snapshot) => new()
    {
        Id = snapshot.Id,
        Description = snapshot.Description,
        DisplayName = snapshot.DisplayName,
        Name = snapshot.Name,
        EditorPluginName = snapshot.EditorPluginName,
        Groups = snapshot.Groups,
        Connectors = snapshot.Connectors.Select(ConnectorTranslator.To).ToImmutableArray()
    };
}
