/*
 * Collects IRS 8949 elements built by the parent factory into six lists, chosen by which of the
 * markers X8949-1 to X8949-6 the source slot id contains, and emits nothing from CreateSlot.
 * DoPostProcessing clusters each list by group copy, rewrites literal acquisition dates, sets
 * copies on the IRS8949, term group and asset group segments, and adds the results to the builder.
 * The lists are instance state, so all CreateSlot calls of a batch must come before the
 * DoPostProcessing call that empties them.
 */
namespace Sollavo.Etl.AgencyUS
{
    using System;
    using Sollavo.Core;
    using Sollavo.Etl.Processing;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Collections.Generic;

    [Export(typeof(ISlotFactory)), ExportMetadata("SessionTargetId", "MEF.CC", IsMultiple = true),
    ExportMetadata("SessionTargetId", "MEF.FF", IsMultiple = true),
    ExportMetadata("SessionTargetId", "MEF.PP", IsMultiple = true),
    ExportMetadata("SessionTargetId", "MEF.SS", IsMultiple = true),
    ExportMetadata("SessionTargetId", "MEF.US", IsMultiple = true),
    ExportMetadata("SessionTargetId", "MEF.US.1040NR", IsMultiple = true),
    ExportMetadata("SessionTargetId", "MEF.US.AX", IsMultiple = true),
    ExportMetadata("SessionTargetId", "MEF.US.1040SSPR", IsMultiple = true),
    ExportMetadata("SessionTargetId", "MEF.US.EXT", IsMultiple = true),
    ExportMetadata("SessionTargetId", "MEF.US.2350", IsMultiple = true),
    ExportMetadata("FactoryNameId", "Return/ReturnData/IRS8949/", IsMultiple = true)
    ]
    public class IRS8949SlotFactory : CustomSlotFactoryBase
    {
        /// <summary>
        /// These are the incoming literal date texts and their output replacements.
        /// ReplaceLiteralDate maps InheritIn to InheritOut and VariousIn to VariousOut, by exact
        /// match only.
        /// </summary>
        private const string InheritIn = "IN/HE/RIT";
        private const string InheritOut = "INHERITED";
        private const string VariousIn = "VA/RI/OUS";
        private const string VariousOut = "Various";
        private const string TxtSuffix = "Txt";

        /// <summary>
        /// Each entry holds the third source segment, the source's original element group, the
        /// source element, the slot built by the parent factory, and that segment's copy.
        /// </summary>
        private readonly List<Tuple<DataSlotSegment, int, IDataElement, DataSlot, int>> aShortNodes;
        private readonly List<Tuple<DataSlotSegment, int, IDataElement, DataSlot, int>> bShortNodes;
        private readonly List<Tuple<DataSlotSegment, int, IDataElement, DataSlot, int>> cShortNodes;
        private readonly List<Tuple<DataSlotSegment, int, IDataElement, DataSlot, int>> aLongNodes;
        private readonly List<Tuple<DataSlotSegment, int, IDataElement, DataSlot, int>> bLongNodes;
        private readonly List<Tuple<DataSlotSegment, int, IDataElement, DataSlot, int>> cLongNodes;

        public IRS8949SlotFactory()
        {
            this.aShortNodes = new List<Tuple<DataSlotSegment, int, IDataElement, DataSlot, int>>();
            this.bShortNodes = new List<Tuple<DataSlotSegment, int, IDataElement, DataSlot, int>>();
            this.cShortNodes = new List<Tuple<DataSlotSegment, int, IDataElement, DataSlot, int>>();

            this.aLongNodes = new List<Tuple<DataSlotSegment, int, IDataElement, DataSlot, int>>();
            this.bLongNodes = new List<Tuple<DataSlotSegment, int, IDataElement, DataSlot, int>>();
            this.cLongNodes = new List<Tuple<DataSlotSegment, int, IDataElement, DataSlot, int>>();
        }

        /// <summary>
        /// Requires a non-null parentFactory, which builds the slot, and a source slot with at
        /// least three segments. Returns null, holding the element back until DoPostProcessing.
        /// </summary>
        public override DataSlot CreateSlot(DataSlot destSlot, Tuple<Binding, IDataElement> data, int sequence, ISlotFactory parentFactory = null)
        {
            var slot = parentFactory.CreateSlot(destSlot, data, sequence, null);
            var segment = data.Item2.Slot.Segments.ToArray()[2];
            var segmentCopy = segment.Copy;

            // The checks are independent, so an id containing none of the markers is stored
            // nowhere and never emitted by this factory.
            if (data.Item2.Slot.Id.Contains("X8949-1"))
            {
                this.aShortNodes.Add(new Tuple<DataSlotSegment, int, IDataElement, DataSlot, int>(segment, data.Item2.Slot.LastSegment.OriginalElementGroup, data.Item2, slot, segmentCopy));
            }

            if (data.Item2.Slot.Id.Contains("X8949-2"))
            {
                this.bShortNodes.Add(new Tuple<DataSlotSegment, int, IDataElement, DataSlot, int>(segment, data.Item2.Slot.LastSegment.OriginalElementGroup, data.Item2, slot, segmentCopy));
            }

            if (data.Item2.Slot.Id.Contains("X8949-3"))
            {
                this.cShortNodes.Add(new Tuple<DataSlotSegment, int, IDataElement, DataSlot, int>(segment, data.Item2.Slot.LastSegment.OriginalElementGroup, data.Item2, slot, segmentCopy));
            }

            if (data.Item2.Slot.Id.Contains("X8949-4"))
            {
                this.aLongNodes.Add(new Tuple<DataSlotSegment, int, IDataElement, DataSlot, int>(segment, data.Item2.Slot.LastSegment.OriginalElementGroup, data.Item2, slot, segmentCopy));
            }

            if (data.Item2.Slot.Id.Contains("X8949-5"))
            {
                this.bLongNodes.Add(new Tuple<DataSlotSegment, int, IDataElement, DataSlot, int>(segment, data.Item2.Slot.LastSegment.OriginalElementGroup, data.Item2, slot, segmentCopy));
            }

            if (data.Item2.Slot.Id.Contains("X8949-6"))
            {
                this.cLongNodes.Add(new Tuple<DataSlotSegment, int, IDataElement, DataSlot, int>(segment, data.Item2.Slot.LastSegment.OriginalElementGroup, data.Item2, slot, segmentCopy));
            }

            return null;
        }

        public override void DoPostProcessing(DataSlotMappingNodeBuilder builder)
        {
            // Keys 1 to 6 name the six lists. A key of 3 or less selects the short term group, and
            // the key itself becomes that group's copy, so list 5 lands in
            // LongTermCapitalGainAndLossGrp copy 5.
            var cachedNodes = new Dictionary<int, List<Tuple<DataSlotSegment, int, IDataElement, DataSlot, int>>>();
            cachedNodes.Add(1, this.ProcessListItems(this.aShortNodes));
            cachedNodes.Add(2, this.ProcessListItems(this.bShortNodes));
            cachedNodes.Add(3, this.ProcessListItems(this.cShortNodes));
            cachedNodes.Add(4, this.ProcessListItems(this.aLongNodes));
            cachedNodes.Add(5, this.ProcessListItems(this.bLongNodes));
            cachedNodes.Add(6, this.ProcessListItems(this.cLongNodes));

            foreach (var nodeGroup in cachedNodes)
            {
                foreach (var node in nodeGroup.Value)
                {
                    var value = node.Item3.Value;
                    var slot = node.Item4;

                    // The fourth segment's copy is read before any rename and becomes the asset
                    // group's copy, so the slot needs at least four segments.
                    int segCopy = slot.Segments.ToArray()[3].Copy;

                    // Only an AcquiredDt element holding one of the two literal texts is
                    // rewritten: VA/RI/OUS becomes Various and the segment is renamed
                    // DateAcquiredTxt. Value must be non-null, since ToString is called on it.
                    if (IsLiteralDateElement(node.Item4.LastSegment.Id, value.ToString()))
                    {
                        value = ReplaceLiteralDate(value.ToString());

                        // Every segment whose id equals the last segment's id is renamed, not just
                        // the last one.
                        slot = ReplaceNameOnSegment(slot, slot.LastSegment.Id, "DateAcquiredTxt");
                    }

                    slot = this.ReplaceCopyOnSegment(slot, "IRS8949", 1);
                    slot = this.ReplaceCopyOnSegment(slot, nodeGroup.Key <= 3 ? "ShortTermCapitalGainAndLossGrp" : "LongTermCapitalGainAndLossGrp", nodeGroup.Key);
                    slot = this.ReplaceCopyOnSegment(slot, "CapitalGainAndLossAssetGrp", segCopy);
                    builder.Add(new DataElement(slot, value, node.Item3, node.Item3.Order));
                }
            }

            // Emptying the lists lets the next batch start fresh; otherwise its post processing
            // would emit these elements again.
            this.aShortNodes.Clear();
            this.bShortNodes.Clear();
            this.cShortNodes.Clear();

            this.aLongNodes.Clear();
            this.bLongNodes.Clear();
            this.cLongNodes.Clear();
        }

        private List<Tuple<DataSlotSegment, int, IDataElement, DataSlot, int>> ProcessListItems(List<Tuple<DataSlotSegment, int, IDataElement, DataSlot, int>> items)
        {
            // An empty list is returned as is, which also keeps First from throwing below.
            if (!items.Any())
            {
                return items;
            }

            var returnValue = new List<Tuple<DataSlotSegment, int, IDataElement, DataSlot, int>>();

            //// NOTE: This will gather the unique group copies of the items, in order of first appearance.
            var groupIds = items.Select(i => { return i.Item4.Parent.Parent.LastSegment.Copy; });

            var uniqueGroupIds = new List<int>();
            uniqueGroupIds.Add(groupIds.First());
            // The Where is evaluated lazily while uniqueGroupIds grows, so each id is compared
            // against the ids kept so far and repeats are skipped. For group copies 2, 1, 2, 3, 1
            // this yields 2, 1, 3.
            foreach (var groupId in groupIds.Where(gId => { return !uniqueGroupIds.Contains(gId); }))
            {
                uniqueGroupIds.Add(groupId);
            }

            // Items are emitted group by group in that order, keeping their original order inside
            // a group, so the example output runs 2, 2, 1, 1, 3.
            foreach (int currGroupIdNum in uniqueGroupIds)
            {
                returnValue.AddRange(items.Where(i => { return i.Item4.Parent.Parent.LastSegment.Copy == currGroupIdNum; }).ToList());
            }

            return returnValue;
        }

        private static string ReplaceLiteralDate(string literalDate)
        {
            if (literalDate.Equals(InheritIn))
            {
                return InheritOut;
            }

            if (literalDate.Equals(VariousIn))
            {
                return VariousOut;
            }

            return literalDate;
        }

        private static bool IsLiteralDateElement(string lastSegment, string dataElementValue)
        {
            return lastSegment.Equals("AcquiredDt") && (dataElementValue == VariousIn || dataElementValue == InheritIn);
        }

        private DataSlot ReplaceNameOnSegment(DataSlot originalSlot, string segmentId, string newId)
        {
            var segments = new List<DataSlotSegment>();

            foreach (var segment in originalSlot.Segments)
            {
                var applicableSegment = segment;

                if (segment.Id.Equals(segmentId))
                {
                    // The replacement keeps the old segment's copy and its metadata when present,
                    // passing null otherwise. Unmatched segments are reused as they are, in a new
                    // DataSlot.
                    applicableSegment = new DataSlotSegment(newId, segment.Copy, segment.HasMetadata ? segment.Metadata : null);
                }

                segments.Add(applicableSegment);
            }

            return new DataSlot(segments);
        }
    }
}
