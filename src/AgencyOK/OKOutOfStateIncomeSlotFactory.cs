/*
 * Holds back slots whose destination id names the out-of-state income additional schedule, then
 * emits them after mapping. CreateSlot lets the parent factory build each slot, records matching
 * ones with their sort keys in _outOfStateNodes, and returns null for them. DoPostProcessing must
 * run after all CreateSlot calls; it adds the stored slots to the builder in order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Sollavo.Etl.Processing;

namespace Sollavo.Etl.AgencyOK
{
    [Export(typeof(ISlotFactory))]
    [ExportMetadata("SessionTargetId", "MEF.OK", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.OK.NONRES", IsMultiple = true)]
    [ExportMetadata("FactoryNameId", "ReturnState/ReturnDataState/FormOK511/PartOne/OutOfStateIncomeAdditionalSch/", IsMultiple = true)]
    public class OKOutOfStateIncomeSlotFactory : CustomSlotFactoryBase
    {
        /// <summary>
        /// Each entry holds four values: the original element group of the source's last segment,
        /// the source element, the slot built by the parent, and the copy number of the source's
        /// third segment.
        /// </summary>
        private readonly List<Tuple<int, IDataElement, DataSlot, int>> _outOfStateNodes = new List<Tuple<int, IDataElement, DataSlot, int>>();

        public override DataSlot CreateSlot(DataSlot destSlot, Tuple<Binding, IDataElement> data, int sequence, ISlotFactory parentFactory = null)
        {
            DataSlot result = parentFactory.CreateSlot(destSlot, data, sequence);
            // This is read for every element, matching or not, so each source slot needs at least
            // three segments.
            int group = data.Item2.Slot.Segments.ToArray()[2].Copy;
            if (destSlot.Id.Contains("OutOfStateIncomeAdditionalSch"))
            {
                _outOfStateNodes.Add(new Tuple<int, IDataElement, DataSlot, int>(data.Item2.Slot.LastSegment.OriginalElementGroup, data.Item2, result, group));
                return null;
            }
            return result;                
        }

        public override void DoPostProcessing(DataSlotMappingNodeBuilder builder)
        {            
            foreach (var dataElem in _outOfStateNodes.OrderBy(t => t.Item4).ThenBy(t => t.Item1))
            {
                DataSlot newSlot = ReplaceCopyOnSegment(dataElem.Item3, "OutOfStateIncomeAdditionalSch", 1);
                builder.Add(new DataElement(newSlot, dataElem.Item2.Value, dataElem.Item2, dataElem.Item2.Order));
            }
            _outOfStateNodes.Clear();
        }
    }
}
