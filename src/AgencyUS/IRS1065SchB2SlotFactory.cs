/*
 * Collects every S corporation shareholder list slot built for Schedule B-2 and writes them all
 * under one group at post-processing. CreateSlot lets the parent factory build the slot, stores it
 * with its source element and returns null. DoPostProcessing then sets the SCorpShareholderListGrp
 * copy to 1 on each slot and adds an element with the source value and order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using Sollavo.Etl.Processing;

namespace Sollavo.Etl.AgencyUS
{
    [Export(typeof(ISlotFactory))]
    [ExportMetadata("SessionTargetId", "MEF.PP", IsMultiple = true)]
    [ExportMetadata("FactoryNameId", "Return/ReturnData/IRS1065ScheduleB2/SCorpShareholderListGrp", IsMultiple = true)]
    public class IRS1065SchB2SlotFactory : CustomSlotFactoryBase
    {
        private readonly List<Tuple<IDataElement, DataSlot>> _sCorpShareHolderListGrpNodes = new List<Tuple<IDataElement, DataSlot>>();

        public override DataSlot CreateSlot(DataSlot destSlot, Tuple<Binding, IDataElement> data, int sequence, ISlotFactory parentFactory = null)
        {
            // There is no null check on parentFactory, so a null parent throws
            // NullReferenceException.
            var slot = parentFactory.CreateSlot(destSlot, data, sequence);
            _sCorpShareHolderListGrpNodes.Add(new Tuple<IDataElement, DataSlot>(data.Item2, slot));
            return null;
        }

        public override void DoPostProcessing(DataSlotMappingNodeBuilder builder)
        {
            foreach (var item in _sCorpShareHolderListGrpNodes)
            {
                var newSlot = ReplaceCopyOnSegment(item.Item2, "SCorpShareholderListGrp", 1);
                builder.Add(new DataElement(newSlot, item.Item1.Value, item.Item1, item.Item1.Order));
            }
            // Clearing stops a later post-processing pass from adding the same elements again.
            _sCorpShareHolderListGrpNodes.Clear();
        }
    }
}
