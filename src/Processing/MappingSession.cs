using System;
using System.Collections.Generic;
using System.Linq;
using Sollavo.Etl.Storage;

namespace Sollavo.Etl.Processing
{
    /// <summary>
    /// What one mapping run of a target works with: the target's slot factories with their
    /// export metadata, and the repository of binding pools.
    /// </summary>
    public class MappingSession
    {
        private readonly List<KeyValuePair<ISlotFactory, SlotFactoryMetadata>> _slotFactories;

        public MappingSession(IEnumerable<KeyValuePair<ISlotFactory, SlotFactoryMetadata>> slotFactories)
        {
            _slotFactories = slotFactories.OrderBy(f => f.Key.GetType().FullName, StringComparer.Ordinal).ToList();
            Bindings = new ItemRepository<string, IBindingPool>();
        }

        public IItemRepository<string, IBindingPool> Bindings { get; private set; }

        public IEnumerable<ISlotFactory> SlotFactories
        {
            get { return _slotFactories.Select(f => f.Key); }
        }

        /// <summary>
        /// The factory whose FactoryNameId, a trailing "/" ignored, is the destination's id or its
        /// longest prefix ending at a segment boundary; on a tie the first by full type name. Null
        /// when no factory serves the destination.
        /// </summary>
        public ISlotFactory GetSlotFactory(DataSlot destination)
        {
            var id = destination.Id;
            ISlotFactory found = null;
            var foundLength = -1;
            foreach (var factory in _slotFactories)
            {
                foreach (var path in factory.Value.FactoryNameId.Select(n => n.TrimEnd('/')))
                {
                    if ((id == path || id.StartsWith(path + "/", StringComparison.Ordinal)) && path.Length > foundLength)
                    {
                        found = factory.Key;
                        foundLength = path.Length;
                    }
                }
            }
            return found;
        }
    }
}
