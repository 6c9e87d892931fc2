/*
 * Variable connector with the same fields as a slot plus an optional calculation strategy; its
 * discriminator is "Var".
 */
using System.Text.Json.Serialization;

namespace ProjectTree.DAL.StoreModels.DeviceTarget.Connectors;

public sealed class VarConnectorStoreModel : BaseConnectorStoreModel
{
    [JsonPropertyName("visu_id")] public string? ConnectorId { get; init; }

    [JsonPropertyName("connected_by_default_component_id")]
    public string? ConnectedByDefaultComponentId { get; init; }

    [JsonPropertyName("connections_group")]
    public string? ConnectionsGroup { get; init; }

    [JsonPropertyName("allow_empty")] public bool AllowEmpty { get; init; }

    [JsonPropertyName("display_name")]
    public string? DisplayName { get; init; }

    /// <summary>
    /// The type is the abstract base, so reading a non-null value needs a converter such as
    /// CalculationStrategyConverter in the serializer options.
    /// </summary>
    [JsonPropertyName("calculation_strategy")]
    public BaseCalculationStrategyStoreModel? CalculationStrategy { get; init; }

    public override string Type => ConnectorDiscriminator.Var.ToString();
}
