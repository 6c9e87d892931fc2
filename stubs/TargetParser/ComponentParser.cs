// Stand-in for the maker's TargetParser library (not served by any registry): reads one component
// of a device target from its JSON text. Scalar values come back as their text ("true", "8").
using System.Collections.Immutable;
using System.Text.Json;

namespace TargetParser;

public interface ITargetParser
{
    Component ParseComponent(string source);
}

public sealed record Component(string? Id, string? Name, string? DisplayName, string? Editor,
    IImmutableList<string>? Groups, IImmutableList<Connector> Connectors);

public sealed record Connector(string Type, string? VisualId, string? ConnectedByDefaultComponentId,
    string? DisplayName, string? AllowEmpty, string? ConnectionsGroup, CalculationStrategy? CalculationStrategy);

public sealed record CalculationStrategy(string Type, string? MaxCount, string? InputOutputStrategy);

public sealed class ComponentParser : ITargetParser
{
    private static readonly JsonDocumentOptions Options = new()
    {
        AllowTrailingCommas = true,
        CommentHandling = JsonCommentHandling.Skip
    };

    public Component ParseComponent(string source)
    {
        using var document = JsonDocument.Parse(source, Options);
        var root = document.RootElement;
        return new Component(Text(root, "id"), Text(root, "name"), Text(root, "display_name"), Text(root, "editor"),
            root.TryGetProperty("groups", out var groups)
                ? groups.EnumerateArray().Select(group => group.GetString()!).ToImmutableList()
                : null,
            root.TryGetProperty("connectors", out var connectors)
                ? connectors.EnumerateArray().Select(ParseConnector).ToImmutableList()
                : ImmutableList<Connector>.Empty);
    }

    private static Connector ParseConnector(JsonElement connector) =>
        new(Required(connector, "type"), Text(connector, "visu_id"),
            Text(connector, "connected_by_default_component_id"), Text(connector, "display_name"),
            Text(connector, "allow_empty"), Text(connector, "connections_group"),
            connector.TryGetProperty("calculation_strategy", out var strategy) && strategy.ValueKind == JsonValueKind.Object
                ? new CalculationStrategy(Required(strategy, "type"), Text(strategy, "max_count"), Text(strategy, "io_strategy"))
                : null);

    private static string Required(JsonElement element, string key) =>
        Text(element, key) ?? throw new FormatException($"The key '{key}' is missing in {element.GetRawText()}");

    private static string? Text(JsonElement element, string key) =>
        element.TryGetProperty(key, out var value) && value.ValueKind != JsonValueKind.Null
            ? value.ValueKind == JsonValueKind.String ? value.GetString() : value.GetRawText()
            : null;
}
