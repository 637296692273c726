/*
 * Maps attachment-link fields into a Florida return so that all links land under one
 * BusinessEntity copy, keeping the copy number each link had in its source. CreateSlot gets the
 * slot from the parent factory and holds back every slot whose destination id contains
 * "AttachmentLink", storing it in a list shared across calls. DoPostProcessing must run after all
 * CreateSlot calls: it rewrites the copy numbers, adds the elements to the builder and clears the
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sollavo.Etl.Model;
using System.ComponentModel.Composition;
using Sollavo.Etl.Processing;

namespace Sollavo.Etl.AgencyFL
{
    [Export(typeof (ISlotFactory))]
    [ExportMetadata("SessionTargetId", "MEF.FLC", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.FLS",IsMultiple = true)]
    [ExportMetadata("FactoryNameId", "ReturnDataState/BusinessEntity/AttachmentLink", IsMultiple = true)]
    public class AttachmentLinkSlotFactory : CustomSlotFactoryBase
    {
        /// <summary>
        /// Each tuple holds the source last segment's OriginalElementGroup, the source element, the
        /// slot from the parent factory, and the copy number of the source's third segment.
        /// </summary>
        private readonly List<Tuple<int, IDataElement, DataSlot, int>> _AttachmentLinkNodes =
            new List<Tuple<int, IDataElement, DataSlot, int>>();

        public override DataSlot CreateSlot(DataSlot destSlot, Tuple<Binding, IDataElement> data, int sequence,
            ISlotFactory parentFactory = null)
        {
            // parentFactory is used without a null check, so callers must always pass one despite
            // the default.
            DataSlot result = parentFactory.CreateSlot(destSlot, data, sequence);
            int copy = data.Item2.Slot.Segments.ToArray()[2].Copy;

            if (destSlot.Id.Contains("AttachmentLink"))
            {
                _AttachmentLinkNodes.Add(new Tuple<int, IDataElement, DataSlot, int>
                    (
                        data.Item2.Slot.LastSegment.OriginalElementGroup,
                        data.Item2,
                        result, 
                        copy
                    ));
                // Returns null instead of the slot; the element is added later in
                // DoPostProcessing.
                return null;
            }
            else
            {
                return result;
            }
        }

        public override void DoPostProcessing(DataSlotMappingNodeBuilder builder)
        {
            // Sorting by source copy, then element group, adds links in copy order, e.g. sources
            // with copies 3 and 1 are added as copy 1, then copy 3.
            foreach (Tuple<int, IDataElement, DataSlot, int> node in _AttachmentLinkNodes.OrderBy(t => t.Item4).ThenBy(t => t.Item1))
            {
                DataSlot adjustedSlot = ReplaceCopyOnSegment(node.Item3, "BusinessEntity", 1);
                adjustedSlot = ReplaceCopyOnSegment(adjustedSlot, "AttachmentLink", node.Item4);

                builder.Add(new DataElement(adjustedSlot, node.Item2.Value, node.Item2, node.Item2.Order));
            }
            // Clearing keeps buffered links from being added again by a later post-processing
            // pass.
            _AttachmentLinkNodes.Clear();
        }
    }
}
