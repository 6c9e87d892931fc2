/*
 * Declares an interface whose implementers expose a read-only string Type.
 */
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace ProjectTree.DAL.StoreModels;

interface IDiscriminator {
    string Type { get; }
}
