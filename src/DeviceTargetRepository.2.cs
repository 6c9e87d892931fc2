/*
 * Keeps device target store models in memory, keyed by unique id, and answers repository messages
 * as an agent. The constructor registers the handlers. Initialize loads store models through the
 * supplied loader, indexes them, and announces snapshots of the loaded targets. CreateTarget
 * stores a translated snapshot of a new aggregate. The two load queries translate stored models
 * back into domain objects, or answer null when nothing matches. The global alias names the agent
 * type that carries the repository's action requests.
 */
global using Repository = AgentModel.Contract.IAgent<AgentModel.Contract.Request<ProjectTree.Application.Messages.DeviceTargetRepository.IAction>>;

using System.Collections.Immutable;
using AgentModel;
using FunctionalProgramming;

namespace ProjectTree.DAL;

internal sealed class DeviceTargetRepository :
    RepositoryAgent<Application.Domain.DeviceTarget.DeviceTarget, string>
{
    /// <summary>
    /// Uses the default string comparer, so target ids are matched case-sensitively, unlike the
    /// case-insensitive component id match below.
    /// </summary>
    private readonly Dictionary<string, StoreModels.DeviceTarget.DeviceTargetStoreModel> _targets = new();

    public DeviceTargetRepository(AgentModel.Contract.IAgent<Exception> errorHandler, AgentModel.Contract.IAgent<AgentModel.Contract.LogMessage> logAgent)
        : base(errorHandler, logAgent)
    {
        RegisterHandler<Initialize>(HandleInitialize);
        RegisterAskHandler<Application.Messages.DeviceTargetRepository.LoadDeviceTargetByUniqueId, Application
            .Domain.DeviceTarget.DeviceTarget?>(HandleLoadByUniqueId);
        RegisterAskHandler<Application.Messages.DeviceTargetRepository.LoadComponentById, Application.Domain
            .DeviceTarget.Component?>(Handle);
        RegisterHandler<Application.Messages.DeviceTargetRepository.CreateTarget>(Handle);
    }

    private void Handle(Application.Messages.DeviceTargetRepository.CreateTarget c)
    {
        // A duplicate unique id throws before anything is written, so an existing entry is never
        // replaced.
        if (_targets.ContainsKey(c.Aggregate.UniqueId))
            throw new InvalidOperationException();
        _targets[c.Aggregate.UniqueId] = Translator.To(c.Aggregate.CreateSnapshot());
    }

    private Application.Domain.DeviceTarget.Component? Handle(Application.Messages.DeviceTargetRepository.LoadComponentById c)
    {
        if (!_targets.TryGetValue(c.TargetUniqueId, out var target))
            return null;

        // Component ids are compared ignoring case. If several components match, the first one in
        // list order is returned.
        var storeModel = target.Components.FirstOrDefault(item =>
            string.Equals(item.Component.Id, c.ComponentId, StringComparison.OrdinalIgnoreCase));
        if (storeModel is null)
            return null;

        return Translator.From(storeModel);
    }

    private async Task HandleInitialize(Initialize c)
    {
        var storeModels = await c.Loader(c.FileNames);

        foreach (var storeModel in storeModels)
        {
            // Add throws on a unique id that is already held, whether it is repeated across the
            // loaded files or matches an earlier entry. When that happens, the initialized event
            // below is not sent.
            _targets.Add(storeModel.Metadata.UniqueId, storeModel);
        }

        // Every held store model is rebuilt into a domain target and snapshotted, so the event
        // also lists any target that was created before initialization.
        await c.Handler.Send(new Application.Messages.DeviceTargetRepositoryInitialized(_targets
            .Values.Select(storeModel => Translator.From(storeModel).CreateSnapshot()).ToImmutableList()));
    }

    private Application.Domain.DeviceTarget.DeviceTarget? HandleLoadByUniqueId(
        Application.Messages.DeviceTargetRepository.LoadDeviceTargetByUniqueId c)
    {
        if (!_targets.TryGetValue(c.UniqueId, out var target))
            return null;
        return Translator.From(target);
    }

    internal sealed class Initialize
    {
        internal Initialize(
            IEnumerable<string> fileNames,
            DomainEventHandler handler,
            Func<IEnumerable<string>, Task<IEnumerable<StoreModels.DeviceTarget.DeviceTargetStoreModel>>> loader)
        {
            // Copies the names into an array, so the caller's sequence is enumerated only once and
            // the loader later receives a fixed list.
            FileNames = fileNames.ToArray();
            Handler = handler;
            Loader = loader;
        }

        internal IReadOnlyCollection<string> FileNames { get; }

        internal DomainEventHandler Handler { get; }

        public Func<IEnumerable<string>, Task<IEnumerable<StoreModels.DeviceTarget.DeviceTargetStoreModel>>> Loader
        {
            get;
        }
    }
}
