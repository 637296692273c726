/*
 * Holds back each value whose destination slot id contains Sch65P and re-adds it during
 * post-processing. Those values are ordered by the copy number of the source slot's third segment,
 * then by the last segment's original element group; other values keep the parent factory's slot.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Sollavo.Etl.Processing;
using Sollavo.Etl.Model;
using Sollavo.Etl.Taxes.Efiling.MeF.Model;

namespace Sollavo.Etl.AgencyAL
{
    [ExportMetadata("FactoryNameId", "ReturnState/ReturnDataState/Sch65P/", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.ALP", IsMultiple = true)]
    [Export(typeof(ISlotFactory))]
    public class ALSchedule65PSlotFactory : CustomSlotFactoryBase
    {
        /// <summary>
        /// Each entry holds the original element group, the source element, the parent factory's
        /// slot and the copy number; entries stay until DoPostProcessing clears them.
        /// </summary>
        readonly List<System.Tuple<int, IDataElement, DataSlot, int>> _sch65PNodes = new List<System.Tuple<int, IDataElement, DataSlot, int>>();

        public override DataSlot CreateSlot(DataSlot destSlot, System.Tuple<Binding, IDataElement> data, int sequence, ISlotFactory parentFactory = null)
        {
            var newSlot = parentFactory.CreateSlot(destSlot, data, sequence);
            var copy = data.Item2.Slot.Segments.ToArray()[2].Copy;

            if (destSlot.Id.Contains("Sch65P"))
            {
                _sch65PNodes.Add(new System.Tuple<int, IDataElement, DataSlot, int>(data.Item2.Slot.LastSegment.OriginalElementGroup, data.Item2, newSlot, copy));
                // Returning null keeps the value out of the immediate mapping; DoPostProcessing
                // adds it later.
                return null;
            }

            return newSlot;
        }

        public override void DoPostProcessing(DataSlotMappingNodeBuilder builder)
        {
            foreach (var node in _sch65PNodes.OrderBy(t => t.Item4).ThenBy(t => t.Item1))
            {
                // The base ReplaceCopyOnSegment is given the stored slot, the segment name Sch65P
                // and 1, and its result is the slot written to the builder.
                var newSlot = base.ReplaceCopyOnSegment(node.Item3, "Sch65P", 1);
                builder.Add(new DataElement(newSlot, node.Item2.Value, node.Item2, node.Item2.Order));
            }
            // Clearing lets this factory instance start empty on its next run.
            _sch65PNodes.Clear();
        }
    }
}
