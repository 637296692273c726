/*
 * Rewrites slots for the Schedule K-1 foreign transaction groups of the 1065 and 1120S returns.
 * The parent factory builds each slot first. When the slot ends in one of the two code elements or
 * in Amt, the copy on the segment just above that element is raised by one, so a group built as
 * copy 1 is written as copy 2.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using Sollavo.Etl.Processing;

namespace Sollavo.Etl.AgencyEx
{
    [Export(typeof(ISlotFactory))]
    [ExportMetadata("SessionTargetId", "MEF.PP", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.SS", IsMultiple = true)]
    [ExportMetadata("FactoryNameId", "Return/ReturnData/IRS1065ScheduleK1/SchK1ForeignTransactionsGrp/", IsMultiple = true)]
    [ExportMetadata("FactoryNameId", "Return/ReturnData/IRS1120SScheduleK1/IRS1120SSchK1FrgnTransGrp/", IsMultiple = true)]

    public class CustomScheduleK1ForeignTransactionsSlotFactory : CustomSlotFactoryBase
    {
        public override DataSlot CreateSlot(DataSlot destSlot, Tuple<Binding, IDataElement> data, int sequence, ISlotFactory parentFactory = null)
        {
            if (parentFactory == null)
            {
                throw new ArgumentNullException("parentFactory", "The CustomScheduleK1ForeignTransactionsSlotFactory requires a parent slot factory to use by default");
            }

            var slot = parentFactory.CreateSlot(destSlot, data, sequence);
            var lastSegment = slot.LastSegment;

            if (lastSegment.Id.Equals("SchK1ForeignTransactionsCd") || lastSegment.Id.Equals("IRS1120SSchK1FrgnTransCd") || lastSegment.Id.Equals("Amt"))
            {
                // Index SegmentCount - 2 picks the entry before the last in SegmentSlots, whose
                // last segment is the group holding the element.
                var secondLastSegment = slot.SegmentSlots.ToArray()[slot.SegmentCount - 2].LastSegment;
                slot = ReplaceCopyOnSegment(slot, secondLastSegment.Id, secondLastSegment.Copy + 1);
            }

            return slot;
        }
    }
}
