/*
 * Holds back state-sourced federal item elements for FormCT10651120SI targets and writes them out
 * only after all are seen, numbering each Member entry by its place among all copies. CreateSlot
 * records each element with its original element group, the copy of its third source segment and
 * the slot built by the parent factory, and returns null. DoPostProcessing then sorts and
 * renumbers the elements and adds them to the builder.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Sollavo.Etl.Processing;

namespace Sollavo.Etl.AgencyCT
{
    [Export(typeof(ISlotFactory))]
    [ExportMetadata("SessionTargetId", "MEF.CTS", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.CTS.Ext", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.CTP", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.CTP.Ext", IsMultiple = true)]
    [ExportMetadata("FactoryNameId", @"ReturnState/ReturnDataState/FormCT10651120SI/StateSourcedFederalItems", IsMultiple = true)]

    public class CtStateSourcedFederalItemsSlotFactory : CustomSlotFactoryBase
    {
        /// <summary>
        /// Each entry is (original element group, source element, slot from the parent factory,
        /// copy number). The list persists across calls until post-processing clears it.
        /// </summary>
        private readonly List<Tuple<int, IDataElement, DataSlot, int>> _members = new List<Tuple<int, IDataElement, DataSlot, int>>();

        public override DataSlot CreateSlot(DataSlot destSlot, Tuple<Binding, IDataElement> data, int sequence, ISlotFactory parentFactory = null)
        {
            DataSlot slot = null;

            if (parentFactory != null)
            {
                slot = parentFactory.CreateSlot(destSlot, data, sequence, null);
            }

            var copySegment = data.Item2.Slot.Segments.ToArray()[2];
            _members.Add(Tuple.Create(data.Item2.Slot.LastSegment.OriginalElementGroup, data.Item2, slot, copySegment.Copy));
            return null;
        }

        public override void DoPostProcessing(DataSlotMappingNodeBuilder builder)
        {
            var orderedMembers = _members.OrderBy(mo => mo.Item4).ThenBy(m => m.Item1);
            // Each copy and group pair is one member, numbered from 1 in that order across all copies.
            var rows = orderedMembers.Select(m => Tuple.Create(m.Item4, m.Item1)).Distinct().ToList();
            foreach (var member in orderedMembers)
            {
                // Tuples compare by value, so IndexOf finds the row for this pair. With copy 1
                // groups 1 and 2 and copy 2 group 1, the last becomes Member 3, and elements
                // sharing a pair share a number.
                var baseSlot = ReplaceCopyOnSegment(member.Item3, "Member", rows.IndexOf(Tuple.Create(member.Item4, member.Item1)) + 1);
                builder.Add(new DataElement(baseSlot, member.Item2.Value.ToString(), member.Item2, member.Item2.Order));
            }
            _members.Clear();
        }
    }
}
