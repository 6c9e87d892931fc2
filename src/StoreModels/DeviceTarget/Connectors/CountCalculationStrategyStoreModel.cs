/*
 * Count strategy whose discriminator is "Count"; its max_count value is read through
 * MaxCountConverter rather than as a plain number.
 */
using System.Text.Json.Serialization;
using ProjectTree.DAL.JsonConverters;

namespace ProjectTree.DAL.StoreModels.DeviceTarget.Connectors;

public sealed class CountCalculationStrategyStoreModel : BaseCalculationStrategyStoreModel
{
    [JsonPropertyName("max_count")]
    [JsonConverter(typeof(MaxCountConverter))]
    public int MaxCount { get; init; }

    public override string Type => CalculationStrategyDiscriminator.Count.ToString();
}
