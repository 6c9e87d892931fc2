/*
 * Events a project store records: stored, with its file and target, or failed.
 */
namespace ProjectTree.Application.Domain.Events;

public sealed record ProjectStored(Guid ProjectUniqueId, string FileName, string DeviceTargetUniqueId);

public sealed record ProjectStoringFailed;
