/*
 * Defers shareholder and officer values in the Form4894 area and re-emits them numbered across
 * form copies. CreateSlot lets the parent factory build each slot and holds back those whose
 * destination id contains ShareholderOfficer. DoPostProcessing runs after the CreateSlot calls,
 * adds the held slots to the builder and empties the list so later calls start from nothing.
 */
using Sollavo.Etl.Processing;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace Sollavo.Etl.AgencyMI
{
    [Export(typeof(ISlotFactory))]
    [ExportMetadata("SessionTargetId", "MEF.MIC.MI4891", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.MIC.MI4892", IsMultiple = true)]
    [ExportMetadata("FactoryNameId", "ReturnState/ReturnDataState/Form4894/", IsMultiple = true)]
    public class ShareHolderOfficerSlotFactory : CustomSlotFactoryBase
    {
        private readonly List<Tuple<int, IDataElement, DataSlot, int>> _shareholderOfficerNodes = new List<Tuple<int, IDataElement, DataSlot, int>>();

        public override DataSlot CreateSlot(DataSlot destSlot, Tuple<Binding, IDataElement> data, int sequence, ISlotFactory parentFactory = null)
        {
            var slot = parentFactory.CreateSlot(destSlot, data, sequence, null);
            // Copy number of the source slot's third segment; a slot with fewer than three
            // segments throws here.
            var formCopy = data.Item2.Slot.Segments.ToArray()[2].Copy;

            if (destSlot.Id.Contains("ShareholderOfficer"))
            {
                _shareholderOfficerNodes.Add(new Tuple<int, IDataElement, DataSlot, int>(data.Item2.Slot.LastSegment.OriginalElementGroup, data.Item2, slot, formCopy));
                // Returning null keeps this slot out of the normal output until DoPostProcessing
                // adds it.
                return null;
            }
            return slot;
        }

        public override void DoPostProcessing(DataSlotMappingNodeBuilder builder)
        {
            foreach (var node in _shareholderOfficerNodes.OrderBy(t => t.Item4).ThenBy(t => t.Item1))
            {
                var builtSlot = ReplaceCopyOnSegment(node.Item3, "Form4894", 1);
                // Entries are sorted by copy, then group, with 32 indexes per copy, so copy 3,
                // group 5 gives 69.
                var index = 32 * (node.Item4 - 1) + node.Item1;
                builtSlot = ReplaceCopyOnSegment(builtSlot, "ShareholderOfficer", index);
                builder.Add(new DataElement(builtSlot, node.Item2.Value, node.Item2, node.Item2.Order));
            }
            _shareholderOfficerNodes.Clear();
        }
    }
}
