/*
 * Moves Schedule PD PartnersDirect elements from later copies onto copies numbered by their
 * element group. CreateSlot builds each slot through the parent factory. Slots outside
 * PartnersDirect, and all elements from copy 1 or lower, are returned unchanged. Other elements
 * are stored with their element group, the element and its slot, and null is returned.
 * DoPostProcessing, run after CreateSlot, groups the stored elements by element group, rewrites
 * each slot's PartnersDirect copy to that group number, adds them to the builder and clears the
 * list.
 */
using System.ComponentModel.Composition;
using Sollavo.Etl.Model;
using Sollavo.Etl.Processing;
using System.Linq;
using System.Collections.Generic;

namespace Sollavo.Etl.AgencyNJ
{
    [Export(typeof(ISlotFactory))]
    [ExportMetadata(nameof(SessionTargetId), "MEF.NJP", IsMultiple = true)]
    [ExportMetadata(nameof(FactoryNameId), "ReturnState/ReturnDataState/SchPD/PartnersDirect", IsMultiple = true)]
    public class NJPartnerDirectFixupVisitor : CustomSlotFactoryBase
    {
        private const string PartnersDirectGroupText = "PartnersDirect";
        /// <summary>
        /// Item1 is the current element group, not the original one used for Form500 and
        /// FormNJ2450, and Item4 is the source copy.
        /// </summary>
        private readonly List<System.Tuple<int, IDataElement, DataSlot, int>> partnersDirectGroup = new List<System.Tuple<int, IDataElement, DataSlot, int>>();

        public override DataSlot CreateSlot(DataSlot destSlot, System.Tuple<Binding, IDataElement> data, int sequence,
            ISlotFactory parentFactory = null)
        {
            if (parentFactory == null) throw new System.Exception("Parent Factory cannot be null!");

            var returnSlot = parentFactory.CreateSlot(destSlot, data, sequence);
            // Requires at least three segments on the source slot.
            var instanceIndex = data.Item2.Slot.Segments.ToArray()[2].Copy;

            // Copy 1 keeps its parent-built slot, so only copies 2 and above are regrouped.
            if (!destSlot.Id.Contains(PartnersDirectGroupText) || instanceIndex <= 1)
                return returnSlot;
            
            partnersDirectGroup.Add(new System.Tuple<int, IDataElement, DataSlot, int>
                (data.Item2.Slot.LastSegment.ElementGroup, data.Item2, returnSlot, instanceIndex));

            return null;
        }

        public override void DoPostProcessing(DataSlotMappingNodeBuilder builder)
        {
            // Take the list of partner directs that we accumulated above and set each
            // copy to its element group
            if (!partnersDirectGroup.Any())
                return;
            
            // GroupBy keeps groups in the order their keys first appear and keeps insertion order
            // inside each group.
            foreach (var group in partnersDirectGroup.GroupBy(i => i.Item1))
            {
                var groupIndex = group.Key;
                foreach (var node in group)
                {
                    // An element in group 3 from source copy 2 lands on PartnersDirect copy 3.
                    var newSlot = ReplaceCopyOnSegment(node.Item3, PartnersDirectGroupText, groupIndex);
                    // The value is passed as a string here, unlike the other factories, which pass
                    // Value as it is.
                    builder.Add(new DataElement(newSlot, node.Item2.Value.ToString(),
                        node.Item2, node.Item2.Order));
                }
            }

            // Clearing resets the shared list for the next set of CreateSlot calls.
            partnersDirectGroup.Clear();
        }

    }
}
