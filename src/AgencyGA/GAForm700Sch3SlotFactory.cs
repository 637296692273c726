using Sollavo.Etl;
using Sollavo.Etl.Processing;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace Sollavo.Etl.AgencyGA
{
    [Export(typeof(ISlotFactory))]
    [ExportMetadata("SessionTargetId", "MEF.GAP", IsMultiple = true)]
    [ExportMetadata("FactoryNameId", "ReturnState/ReturnDataState/Form700/Sch4/", IsMultiple = true)]
    public class GAForm700Sch3SlotFactory : CustomSlotFactoryBase
    {
        //PartnerData is our inflater segment that gets mapped to the GA -d segment codes.
        //A normal data slot like so:
        //  :RETURN01-ReturnState:RETURN01-ReturnDataState:RETURN01-Form700:Sch4:PartnerInfo[1]:PartnerData[15198]
        // should be changed to
        //  :RETURN01-ReturnState:RETURN01-ReturnDataState:RETURN01-Form700:Sch4:PartnerInfo[1]:PartnerData[d0144]
        // where the correct inflater segment is used.
        // See the XML to see what segment codes we do for this form.
        // We only want to apply this inflating once, however.  Too many -d segments can
        // trigger errors in GA so we have to build up a list of PartnerData nodes and
        // apply this logic in post processing.
        private readonly List<Tuple<int, IDataElement, DataSlot, int>> _partnerDataNodes = new List<Tuple<int, IDataElement, DataSlot, int>>();

        /// <summary>
        /// Every slot is built by the parent factory first, so a PartnerData slot that is held back
        /// still keeps its full path for renumbering later.
        /// </summary>
        public override DataSlot CreateSlot(DataSlot destSlot, Tuple<Binding, IDataElement> data, int sequence, ISlotFactory parentFactory = null)
        {
            var slot = parentFactory.CreateSlot(destSlot, data, sequence, null);
            // The copy number of the third segment is the form copy. It sets the sort order and
            // the 17-row block the entry lands in.
            var copy = data.Item2.Slot.Segments.ToArray()[2].Copy;

            if (destSlot.Id.Contains(@"PartnerData"))
            {
                _partnerDataNodes.Add(new Tuple<int, IDataElement, DataSlot, int>(data.Item2.Slot.LastSegment.OriginalElementGroup,
                                                                                  data.Item2, slot, copy));
                // Returning null keeps the entry out of normal mapping. It is emitted only once,
                // from post-processing.
                return null;
            }

            return slot;
        }

        public override void DoPostProcessing(DataSlotMappingNodeBuilder builder)
        {
            // Entries are sorted by copy and then by group, so the rows are added in index order.
            foreach (var partnerNode
                in _partnerDataNodes.OrderBy(t => t.Item4).ThenBy(t => t.Item1))
            { // index is calculated by A[i] = 17 * (B - 1) + i, like [COPY*17 + ROW]
                var rowIndex = partnerNode.Item1;
                // The row is the group itself. For example, group 3 on copy 2 gives row 3 and index
                // 17*1+3 = 20.
                var newIndex = 17*(partnerNode.Item4 - 1) + rowIndex;
                var newSlot = ReplaceCopyOnSegment(partnerNode.Item3, "PartnerData", newIndex);
                builder.Add(new DataElement(newSlot, partnerNode.Item2.Value, partnerNode.Item2, partnerNode.Item2.Order));
            }

            // Clearing the list means a later run starts empty and does not emit these rows a
            // second time.
            _partnerDataNodes.Clear();
        }
    }
}
