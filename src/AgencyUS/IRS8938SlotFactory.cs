/*
 * Gathers IRS8938 output from several source form copies into one IRS8938 form for the listed MEF
 * targets. CreateSlot ranks each element by the copy of the source's third segment, adding one to
 * the rank unless that segment reads X8938-1 or X8938-2. It then holds back every slot whose
 * destination id mentions IRS8938 and returns the rest unchanged. DoPostProcessing emits the held
 * elements in rank and row order, renumbered into blocks of 100, and clears the list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Sollavo.Etl.Model;
using Sollavo.Etl.Processing;

namespace Sollavo.Etl.AgencyUS
{
    [Export(typeof(ISlotFactory))]
    [ExportMetadata("SessionTargetId", "MEF.CC", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.FF", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.PP", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.SS", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.US", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.US.1040NR", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.US.AX", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.US.1040SSPR", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.US.EXT", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.US.2350", IsMultiple = true)]
    [ExportMetadata("FactoryNameId", "Return/ReturnData/IRS8938/",
        IsMultiple = true)]
    public class IRS8938SlotFactory : CustomSlotFactoryBase
    {
        private readonly List<Tuple<int, IDataElement, DataSlot, int>>
            _irs8938Nodes = new List<Tuple<int, IDataElement, DataSlot, int>>();

        public override DataSlot CreateSlot(DataSlot destSlot, Tuple<Binding, IDataElement> data, int sequence,
            ISlotFactory parentFactory = null)
        {
            var newSlot = parentFactory.CreateSlot(destSlot, data, sequence);
            var segment = data.Item2.Slot.Segments.ToArray()[2];
            
            var rankedCopy = segment.Copy;
            // The comparison is on the segment's text form and is exact and case-sensitive, so
            // only those two strings keep their copy as the rank.
            if (segment.ToString() != "X8938-1" && segment.ToString() != "X8938-2")
            {
                rankedCopy++;
            }

            if (destSlot.Id.Contains("IRS8938"))
            {
                _irs8938Nodes.Add(new Tuple<int, IDataElement, DataSlot, int>(data.Item2.Slot.LastSegment.OriginalElementGroup, data.Item2,newSlot, rankedCopy));
                return null;
            }

            return newSlot;
        }

        public override void DoPostProcessing(DataSlotMappingNodeBuilder builder)
        {
            foreach (var item in _irs8938Nodes.OrderBy(t => t.Item4).ThenBy(t => t.Item1))
            {
                // Each ranked copy gets a block of 100 rows; for example copy 2 with group 3 gives
                // (2 - 1) * 100 + 3 = 103.
                var originalElementGroup = (item.Item4 - 1) * 100 + item.Item1;
                // Every held element is forced onto IRS8938 copy 1, so separate source forms merge
                // into one.
                var destSlot = ReplaceCopyOnSegment(item.Item3, "IRS8938", 1);
                // The same row number is applied to both the other-foreign-asset and the
                // foreign-financial-account group segments of the slot.
                destSlot = ReplaceCopyOnSegment(destSlot, "OtherForeignAssetGrp", originalElementGroup);
                destSlot = ReplaceCopyOnSegment(destSlot, "ForeignFinclAccountGrp", originalElementGroup);
                builder.Add(new DataElement(destSlot, item.Item2.Value, item.Item2, item.Item2.Order));
            }

            // Clearing stops the next pass from emitting these elements again.
            _irs8938Nodes.Clear();
        }
    }
}
