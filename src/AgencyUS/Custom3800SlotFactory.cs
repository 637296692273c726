/*
 * Renumbers the general business credit groups of Form 3800. The one-cardinality base builds each
 * slot. For slots under GenBusCrOrEligSmllBusCrGrp, the fifth segment of the destination slot is
 * the pivot. Its copy comes from a lookup keyed by the source parent slot, the pivot id and the
 * element group, which hands out 1, 2, 3 in order of first sight. The lookup and counter live on
 * the instance, so numbers keep rising across every call made on it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Sollavo.Etl.Processing;

namespace Sollavo.Etl.AgencyUS
{
    [Export(typeof(ISlotFactory))]
    [ExportMetadata("SessionTargetId", "MEF.CC", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.US", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.US.1040NR", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.US.AX", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.US.EXT", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.US.2350", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.FF", IsMultiple = true)]
    [ExportMetadata("FactoryNameId", "Return/ReturnData/IRS3800", IsMultiple = true)]
    public class Custom3800SlotFactory : OneCardinalitySlotFactory
    {
        /// <summary>
        /// Tuple keys compare by their parts, so equal parent slots with the same pivot id and
        /// group share one copy number.
        /// </summary>
        private readonly Dictionary<Tuple<DataSlot, string, int>, int> _lookup = new Dictionary<Tuple<DataSlot, string, int>, int>();

        private int _pivotCopy;

        public override DataSlot CreateSlot(DataSlot destSlot, Tuple<Binding, IDataElement> tuple, int sequence, ISlotFactory parentFactory = null)
        {
            var slot = base.CreateSlot(destSlot, tuple, sequence, parentFactory);

            if (slot.Id.StartsWith("Return/ReturnData/IRS3800/GenBusCrOrEligSmllBusCrGrp"))
            {
                var dataSlot = tuple.Item2.Slot;
                var parentDataSlot = dataSlot.Parent;

                // Index 4 needs at least five segments in destSlot; with fewer, ToArray()[4]
                // throws IndexOutOfRangeException.
                var pivotSegment = destSlot.Segments.ToArray()[4];
                var grouping = dataSlot.LastSegment.ElementGroup;
                var copy = GetCopy(parentDataSlot, pivotSegment, grouping);

                slot = ReplaceCopyOnSegment(slot, pivotSegment.Id, copy);
            }

            return slot;
        }

        private int GetCopy(DataSlot parentForm, DataSlotSegment pivotSegment, int group)
        {
            var key = Tuple.Create(parentForm, pivotSegment.Id, group);
            int value;
            if (!_lookup.TryGetValue(key, out value))
            {
                // Pre-increment means the first new key gets 1 and the next new key gets 2, while
                // a key seen before keeps its number.
                value = ++_pivotCopy;
                _lookup[key] = value;
            }

            return value;
        }

        protected override int GetCopyWithElementGroup(int sequence, DataSlot slot)
        {
            // Example: sequence 2 with element group 3 gives copy 4, and sequence 1 with group 1
            // gives copy 1.
            return sequence - 1 + slot.LastSegment.ElementGroup;
        }
    }
}
