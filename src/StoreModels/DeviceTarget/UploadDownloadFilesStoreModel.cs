/*
 * Holds the required list of file groups marked for upload.
 */
using System.Collections.Immutable;

namespace ProjectTree.DAL.StoreModels.DeviceTarget;

internal sealed class UploadDownloadFilesStoreModel
{
    public required ImmutableArray<FileNamesStoreModel> Upload { get; init; }
}
