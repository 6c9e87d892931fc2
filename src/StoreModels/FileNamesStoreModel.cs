/*
 * Names a file set by id and lists its file names; both are required.
 */
using System.Collections.Immutable;

namespace ProjectTree.DAL.StoreModels;

internal sealed class FileNamesStoreModel
{
    public required string Id { get; init; }
    
    public required ImmutableArray<string> Files { get; init; }
}
