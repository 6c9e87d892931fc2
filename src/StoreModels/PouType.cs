/*
 * Defines the three POU kinds as a public enum with fixed numeric values.
 */
using ProjectTree.DAL.StoreModels.DeviceTarget;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ProjectTree.DAL.StoreModels;

/// <summary>
/// The converter writes these values to JSON as their names rather than as numbers.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum PouType {
		Program = 0,
		Function = 1,
		FunctionBlock = 2
}
