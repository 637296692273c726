using System;
using System.Linq;

namespace Sollavo.Etl.Processing
{
    /// <summary>
    /// Base of the plug-in slot factories.
    /// </summary>
    public abstract class CustomSlotFactoryBase : ISlotFactory
    {
        /// <summary>
        /// The export metadata keys a factory is registered under.
        /// </summary>
        public const string SessionTargetId = nameof(SlotFactoryMetadata.SessionTargetId);
        public const string FactoryNameId = nameof(SlotFactoryMetadata.FactoryNameId);

        /// <summary>
        /// Leaves the slot to the parent factory.
        /// </summary>
        public virtual DataSlot CreateSlot(DataSlot destSlot, Tuple<Binding, IDataElement> data, int sequence, ISlotFactory parentFactory = null)
        {
            return parentFactory.CreateSlot(destSlot, data, sequence);
        }

        /// <summary>
        /// Holds nothing back, so there is nothing to add.
        /// </summary>
        public virtual void DoPostProcessing(DataSlotMappingNodeBuilder builder)
        {
        }

        /// <summary>
        /// A new slot in which every segment whose id is copyAt has the copy copyOnWith; the slot
        /// passed in is left unchanged, and returned as it is when no segment matches. A null slot
        /// gives null.
        /// </summary>
        protected DataSlot ReplaceCopyOnSegment(DataSlot copyOn, string copyAt, int copyOnWith = 1)
        {
            return copyOn == null
                ? null
                : new DataSlot(copyOn.Segments.Select(s => s.Id == copyAt ? s.With(s.Id, copyOnWith) : s));
        }

        /// <summary>
        /// A new slot in which every segment whose id is segmentId is renamed to newId, keeping its
        /// copy and metadata; the slot passed in is left unchanged.
        /// </summary>
        protected DataSlot ReplaceNameOnSegment(DataSlot slot, string segmentId, string newId)
        {
            return new DataSlot(slot.Segments.Select(s => s.Id == segmentId ? s.With(newId, s.Copy) : s));
        }
    }
}
