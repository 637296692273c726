/*
 * Holds back FormNJ2450 elements during slot creation and re-emits them at the end. CreateSlot
 * builds every slot through the parent factory; when the destination id contains the form name it
 * stores the element, its slot, original element group and form copy, and returns null instead of
 * the slot. DoPostProcessing, which must run after all CreateSlot calls, adds the stored elements
 * to the builder sorted by form copy, then by group, all at copy 1, and empties the list.
 */
using System.ComponentModel.Composition;
using Sollavo.Etl.Processing;
using System.Linq;
using System.Collections.Generic;

namespace Sollavo.Etl.AgencyNJ
{
    [Export(typeof (ISlotFactory))]
    [ExportMetadata(nameof(SessionTargetId), "MEF.NJ", IsMultiple = true)]
    [ExportMetadata(nameof(SessionTargetId), "MEF.NJ.NONRES", IsMultiple = true)]
    [ExportMetadata(nameof(FactoryNameId), "ReturnState/ReturnDataState/FormNJ2450", IsMultiple = true)]
    public class NJ2450SlotFactory : CustomSlotFactoryBase
    {
        /// <summary>
        /// Item1 is the original element group, Item2 the source element, Item3 the parent-built
        /// slot and Item4 the copy of the third segment.
        /// </summary>
        private readonly List<System.Tuple<int, IDataElement, DataSlot, int>> nj2450Nodes =
            new List<System.Tuple<int, IDataElement, DataSlot, int>>();

        private const string Nj2450FormName = "FormNJ2450";

        public override DataSlot CreateSlot(DataSlot destSlot, System.Tuple<Binding, IDataElement> data, int sequence,
            ISlotFactory parentFactory = null)
        {
            if (parentFactory == null) throw new System.ArgumentNullException(nameof(parentFactory),
                            $"The {nameof(NJ2450SlotFactory)} requires a parent slot factory to use by default");

            var returnSlot = parentFactory.CreateSlot(destSlot, data, sequence);
            // Needs at least three source segments, and is read before the name check even for
            // slots that pass through.
            var formCopy = data.Item2.Slot.Segments.ToArray()[2].Copy;

            if (!destSlot.Id.Contains(Nj2450FormName))
                return returnSlot;

            nj2450Nodes.Add(new System.Tuple<int, IDataElement, DataSlot, int>(data.Item2.Slot.LastSegment.OriginalElementGroup,
                data.Item2, returnSlot, formCopy));

            // A null return marks an element held for DoPostProcessing.
            return null;
        }

        public override void DoPostProcessing(DataSlotMappingNodeBuilder builder)
        {
            foreach (var node in nj2450Nodes.OrderBy(t => t.Item4)
                .ThenBy(t => t.Item1))
            {
                // Every held element goes to copy 1 of the form segment, so the builder's order
                // comes only from the sort above.
                var ds = ReplaceCopyOnSegment(node.Item3, Nj2450FormName, 1);
                builder.Add(new DataElement(ds, node.Item2.Value, node.Item2, node.Item2.Order));
            }

            // Clearing keeps a later run from re-emitting these elements.
            nj2450Nodes.Clear();
        }
    }
}
