/*
 * Keeps device targets in memory as store models keyed by unique id and serves them through
 * message handlers registered in the constructor. An Initialize message fills the dictionary from
 * a loader function, then announces the loaded targets as snapshots. CreateTarget adds one target,
 * and the two lookup requests answer with options. Domain objects are produced only on the way
 * out, by translating the stored form.
 */
using AgentModel;
using AgentModel.Contract;
using FunctionalProgramming;
using ProjectTree.Application.Messages;
using ProjectTree.Application.Messages.DeviceTargetRepository;
using ProjectTree.DAL.StoreModels.DeviceTarget;
using System.Collections.Immutable;

namespace ProjectTree.DAL
{
    internal sealed class DeviceTargetRepository : RepositoryAgent<Application.Domain.DeviceTarget.DeviceTarget, string>
    {
        /// <summary>
        /// Carries what startup needs: the file names to read, the handler to notify when loading
        /// finishes, and the loader that turns file names into store models.
        /// </summary>
        internal sealed class Initialize
        {
            internal Initialize(IEnumerable<string> fileNames, DomainEventHandler handler, Func<IEnumerable<string>, Task<IEnumerable<DeviceTargetStoreModel>>> loader)
            {
                // ToArray copies the names at construction, so later changes to the caller's
                // sequence do not affect loading.
                FileNames = fileNames.ToArray();
                Handler = handler;
                Loader = loader;
            }

            internal IReadOnlyCollection<string> FileNames { get; }

            internal DomainEventHandler Handler { get; }

            public Func<IEnumerable<string>, Task<IEnumerable<DeviceTargetStoreModel>>> Loader { get; }
        }

        /// <summary>
        /// Keys use the default case-sensitive string comparison, so "Abc" and "abc" are distinct
        /// targets.
        /// </summary>
        private readonly Dictionary<string, DeviceTargetStoreModel> _targets = new Dictionary<string, DeviceTargetStoreModel>();

        public DeviceTargetRepository(IAgent<Exception> errorHandler, IAgent<LogMessage> logAgent) : base(errorHandler, logAgent)
        {
            RegisterHandler<Initialize>(HandleInitialize);
            RegisterAskHandler<LoadDeviceTargetByUniqueId, Option<Application.Domain.DeviceTarget.DeviceTarget>>(HandleLoadByUniqueId);
            RegisterAskHandler<LoadComponentById, Option<Application.Domain.DeviceTarget.Component>>(Handle);
            RegisterHandler<CreateTarget>(Handle);
        }

        private void Handle(CreateTarget c)
        {
            // A duplicate id is rejected with InvalidOperationException instead of overwriting the
            // stored target.
            if (_targets.ContainsKey(c.Aggregate.UniqueId))
            {
                throw new InvalidOperationException();
            }

            _targets[c.Aggregate.UniqueId] = Translator.To(c.Aggregate.CreateSnapshot());
        }

        private Option<Application.Domain.DeviceTarget.Component> Handle(LoadComponentById c)
        {
            if (!_targets.TryGetValue(c.TargetUniqueId, out DeviceTargetStoreModel? deviceTarget))
            {
                return Prelude.None;
            }

            // Component ids match ignoring case, unlike target ids. With "PLC1" and "plc1" both
            // present, the first one in list order is returned.
            ComponentWithSourceStoreModel? component = deviceTarget.Components.FirstOrDefault(item => string.Equals(item.Component.Id, c.ComponentId, StringComparison.OrdinalIgnoreCase));
            return component.AsOption().Map(Translator.From);
        }

        private async Task HandleInitialize(Initialize c)
        {
            IEnumerable<DeviceTargetStoreModel> targets = await c.Loader(c.FileNames);
            foreach (DeviceTargetStoreModel target in targets)
            {
                // Add throws on a repeated unique id, so duplicate targets across the loaded files
                // stop initialization before the notice is sent.
                _targets.Add(target.Metadata.UniqueId, target);
            }

            // The notice carries immutable snapshots of every target held at this point, including
            // any created before initialization.
            await c.Handler.Send(new DeviceTargetRepositoryInitialized(_targets.Values.Select(storeModel => Translator.From(storeModel).CreateSnapshot()).ToImmutableList()));
        }

        private Option<Application.Domain.DeviceTarget.DeviceTarget> HandleLoadByUniqueId(LoadDeviceTargetByUniqueId c)
        {
            if (!_targets.TryGetValue(c.UniqueId, out DeviceTargetStoreModel? deviceTarget))
            {
                return Prelude.None;
            }

            return Translator.From(deviceTarget).AsOption();
        }
    }
}
