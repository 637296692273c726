/*
 * Builds Form 8919 slots through the form-pair base, set up with IRS8919, X8919-H and X8919-W, and
 * then renumbers the per-firm groups. For destinations under UncollectedSocSecMedTaxPerFirm, the
 * copy on that segment is (sequence - 1) plus the source element group.
 */
using System;
using System.ComponentModel.Composition;
using Sollavo.Etl.Processing;


namespace Sollavo.Etl.AgencyUS
{
    [Export(typeof(ISlotFactory))]
    [ExportMetadata("SessionTargetId", "MEF.US", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.US.1040NR", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.US.AX", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.US.1040SSPR", IsMultiple = true)]
    [ExportMetadata("FactoryNameId", "Return/ReturnData/IRS8919/", IsMultiple = true)]

    public class Custom8919SlotFactory : CustomFormPairSlotFactory
    {
        public Custom8919SlotFactory() : base("IRS8919", "X8919-H", "X8919-W")
        {
        }

        public override DataSlot CreateSlot(DataSlot destSlot, Tuple<Binding, IDataElement> data, int sequence, ISlotFactory parentFactory = null)
        {
            var slot = base.CreateSlot(destSlot, data, sequence, parentFactory);
            if (destSlot.Id.StartsWith("Return/ReturnData/IRS8919/UncollectedSocSecMedTaxPerFirm"))
            {
                int grouping = data.Item2.Slot.LastSegment.ElementGroup;
                // Example: sequence 2 and element group 1 give copy 2, and sequence 1 and group 3
                // give copy 3.
                int copy = (sequence - 1) + grouping;
                slot = ReplaceCopyOnSegment(slot, "UncollectedSocSecMedTaxPerFirm", copy);
            }
            return slot;
        }
    }
}
