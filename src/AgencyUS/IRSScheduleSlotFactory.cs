/*
 * Holds back each schedule element the parent factory builds, remembering the id of the
 * destination slot's third segment. On post processing it sets that segment's copy to 1 and adds
 * the element to the builder with its value as text, in arrival order. The list is shared between
 * the two methods, so a batch's CreateSlot calls come before the DoPostProcessing call that clears
 * it.
 */
namespace Sollavo.Etl.AgencyUS
{
    using System;
    using Sollavo.Core;
    using Sollavo.Etl.Processing;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Collections.Generic;

    // MEF offers the class as an ISlotFactory for the listed session targets and schedule paths.
    [Export(typeof(ISlotFactory)), ExportMetadata("SessionTargetId", "MEF.CC", IsMultiple = true),
    ExportMetadata("SessionTargetId", "MEF.SS", IsMultiple = true),
    ExportMetadata("SessionTargetId", "MEF.PP", IsMultiple = true),
    ExportMetadata("FactoryNameId", "Return/ReturnData/ItemizedOtherIncomeSchedule", IsMultiple = true),
    ExportMetadata("FactoryNameId", "Return/ReturnData/ItemizedOtherCostsSchedule", IsMultiple = true),
    ExportMetadata("FactoryNameId", "Return/ReturnData/ItemizedOtherCurrentAssetsSch", IsMultiple = true),
    ExportMetadata("FactoryNameId", "Return/ReturnData/ItemizedOthCurrLiabilitiesSch", IsMultiple = true),
    ExportMetadata("FactoryNameId", "Return/ReturnData/ItemizedOtherIncreasesSchedule", IsMultiple = true),
    ExportMetadata("FactoryNameId", "Return/ReturnData/ItemizedOtherDecreasesSchedule", IsMultiple = true),
    ExportMetadata("FactoryNameId", "Return/ReturnData/OthExpenseDedItemsWithDiffSch", IsMultiple = true),
    ExportMetadata("FactoryNameId", "Return/ReturnData/AccumAdjAcctOtherAdditionsSch", IsMultiple = true),
    ExportMetadata("FactoryNameId", "Return/ReturnData/AccumAdjAcctOthReductionsSch", IsMultiple = true),
    ExportMetadata("FactoryNameId", "Return/ReturnData/ItemizedDedNotChargedBooksSch2", IsMultiple = true),
    ExportMetadata("FactoryNameId", "Return/ReturnData/ItemizedIncmNotRecOnBooksSch2", IsMultiple = true),
    ExportMetadata("FactoryNameId", "Return/ReturnData/ItemizedOtherAssetsSchedule", IsMultiple = true),
    ExportMetadata("FactoryNameId", "Return/ReturnData/ItemizedOtherCostsSchedule", IsMultiple = true),
    ExportMetadata("FactoryNameId", "Return/ReturnData/ItemizedOtherIncomeSchedule2", IsMultiple = true),
    ExportMetadata("FactoryNameId", "Return/ReturnData/ItemizedOtherInvestmentsSch", IsMultiple = true),
    ExportMetadata("FactoryNameId", "Return/ReturnData/ItemizedOtherDeductionSch2", IsMultiple = true),
    ExportMetadata("FactoryNameId", "Return/ReturnData/ItemizedSection263ACostsSch", IsMultiple = true),
    ExportMetadata("FactoryNameId", "Return/ReturnData/ScheduleLOtherAssetsStatement", IsMultiple = true),
    ExportMetadata("FactoryNameId", "Return/ReturnData/ScheduleLOtherCurrentLiabStmt", IsMultiple = true)
    ]
    public class IRSScheduleSlotFactory : CustomSlotFactoryBase
    {
        private readonly List<Tuple<IDataElement, DataSlot, string>> _schNodes = new List<Tuple<IDataElement, DataSlot, string>>();

        public override DataSlot CreateSlot(DataSlot destSlot, Tuple<Binding, IDataElement> data, int sequence, ISlotFactory parentFactory = null)
        {
            var slot = parentFactory.CreateSlot(destSlot, data, sequence, null);

            // The segment id comes from destSlot, not from the built slot, so destSlot needs at
            // least three segments; a non-null parentFactory is also required.
            _schNodes.Add(new Tuple<IDataElement, DataSlot, string>(data.Item2, slot, destSlot.Segments.ElementAt(2).Id));
            return null;
        }

        public override void DoPostProcessing(DataSlotMappingNodeBuilder builder)
        {
            foreach (var item in _schNodes)
            {
                // Copy 1 is passed for every element, whatever its source copy was.
                var copySlot = ReplaceCopyOnSegment(item.Item2, item.Item3, 1);
                // The value is passed as a string, so Value must be non-null for ToString.
                builder.Add(new DataElement(copySlot, item.Item1.Value.ToString(), item.Item1, item.Item1.Order));
            }

            // Clearing keeps these elements from being emitted again with the next batch.
            _schNodes.Clear();
        }
    }
}
