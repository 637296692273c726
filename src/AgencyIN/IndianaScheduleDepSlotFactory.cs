/*
 * Builds destination slots for Indiana dependent schedule fields under the three IN targets. The
 * copy number comes from the source element's group. CreateSlot lets the parent factory make the
 * slot first. ReplaceCopyOnSegment then sets the copy on a segment chosen by the field name.
 */
using System;
using System.ComponentModel.Composition;
using Sollavo.Etl.Processing;

namespace Sollavo.Etl.AgencyIN
{
    [Export(typeof(ISlotFactory))]
    [ExportMetadata("SessionTargetId", "MEF.IN", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.IN.NONRES", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.IN.RNR", IsMultiple = true)]
    [ExportMetadata("FactoryNameId", "ReturnState/ReturnDataState/SchINDEP", IsMultiple = true)]
    public class IndianaScheduleDepSlotFactory : CustomSlotFactoryBase
    {
        public override DataSlot CreateSlot(DataSlot destSlot, Tuple<Binding, IDataElement> data, int sequence,
                                            ISlotFactory parentFactory = null)
        {
            // The parent factory is dereferenced, so callers must pass one.
            var slot       = parentFactory.CreateSlot(destSlot, data, sequence);
            var fieldName  = slot.LastSegment.Id;
            // The source element's group becomes the copy, so each dependent's fields land in the
            // same numbered copy.
            var copy       = data.Item2.Slot.LastSegment.ElementGroup;
            // ChildNumber and ChildSSN take the copy on their own segment, and every other field
            // takes it on the ChildName segment.
            if (fieldName.Equals("ChildNumber") || fieldName.Equals("ChildSSN"))
            {
                slot = ReplaceCopyOnSegment(slot, fieldName, copy);
            }
            else
            {
                slot = ReplaceCopyOnSegment(slot, "ChildName", copy);
            }
            return slot;
        }
   }
}
