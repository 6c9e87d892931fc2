/*
 * Holds one target component together with the groups read alongside it.
 */
using System.Collections.Generic;

namespace ProjectTree.DAL.StoreModels.DeviceTarget;

public sealed class ComponentWrapper
{
    public ComponentStoreModel Component { get; init; }

    public IReadOnlyCollection<GroupStoreModel> Groups { get; init; }
}
