/*
 * Size strategy with a max_count and an io_strategy name. Its discriminator is "Size", and
 * max_count here is read as a plain int.
 */
using System.Text.Json.Serialization;

namespace ProjectTree.DAL.StoreModels.DeviceTarget.Connectors;

public sealed class SizeCalculationStrategyStoreModel : BaseCalculationStrategyStoreModel
{
    [JsonPropertyName("max_count")]
    public int MaxCount { get; init; }
    
    [JsonPropertyName("io_strategy")]
    public string? IoStrategy { get; init; }

    public override string Type => CalculationStrategyDiscriminator.Size.ToString();
}
