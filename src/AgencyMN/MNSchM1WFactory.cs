/*
 * Renumbers SchM1W slots built by a parent factory. The source form is found by the id of the
 * source path's third segment, looked up case-insensitively among registered form groups.
 * W2StateTax, W2GAnd1099StateTax and BusnStateTax entries are buffered and CreateSlot returns
 * null. DoPostProcessing then places them under SchM1W copy 1, computes their repeat indexes and
 * clears the buffers. Other slots from registered forms take their copy from the form group; slots
 * from other forms pass through unchanged. All groups draw from one shared counter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Sollavo.Etl.Model;
using Sollavo.Etl.Processing;

namespace Sollavo.Etl.AgencyMN
{
    [Export(typeof (ISlotFactory))]
    [ExportMetadata("SessionTargetId", "MEF.MN", IsMultiple = true)]
    [ExportMetadata("FactoryNameId", "ReturnState/ReturnDataState/SchM1W", IsMultiple = true)]
    public class MNSchM1WFactory : CustomSlotFactoryBase
    {
        /// <summary>
        /// The segment whose copy CreateSlot replaces is "SchM1W" by default, while
        /// DoPostProcessing always names "SchM1W" directly.
        /// </summary>
        private readonly string _xmlSegmentKey;
        /// <summary>
        /// Several form names can map to the same FormGroup object and so share its copy numbers.
        /// </summary>
        private readonly Dictionary<string, FormGroup> _lookup = new Dictionary<string, FormGroup>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Tuple fields are the original element group, the source element, the rewritten slot, and
        /// the adjusted source copy.
        /// </summary>
        private readonly List<Tuple<int, IDataElement, DataSlot, int>> _w2Nodes = new List<Tuple<int, IDataElement, DataSlot, int>>();
        private readonly List<Tuple<int, IDataElement, DataSlot, int>> _w2GNodes = new List<Tuple<int, IDataElement, DataSlot, int>>();

        private readonly List<Tuple<int, IDataElement, DataSlot, int>> _busnStateTaxNodes =
            new List<Tuple<int, IDataElement, DataSlot, int>>();

        /// <summary>
        /// The counter is shared by every group and is incremented before it is returned, so the
        /// first copy handed out is 1.
        /// </summary>
        private int _nextCopy;

        private class FormGroup
        {
            private readonly Func<int> _getNextCopy;
            private int _copy;
            /// <summary>
            /// This lookup is used only when the group resolves copies by source copy.
            /// </summary>
            private readonly Dictionary<int, int> _sourceCopyLookup = new Dictionary<int, int>();
            private readonly bool _useSourceCopyDuringResolution;

            public FormGroup(bool useSourceCopyDuringResolution, Func<int> getNextCopy)
            {
                _getNextCopy = getNextCopy;
                _useSourceCopyDuringResolution = useSourceCopyDuringResolution;
            }

            /// <summary>
            /// In source-copy mode, each new source copy takes the next counter value and repeats
            /// reuse it: sources 3, 5, 3 give 1, 2, 1. Otherwise the group takes one number on its
            /// first call, with 0 meaning unassigned, and returns that number for every source
            /// copy.
            /// </summary>
            public int GetCopy(int sourceCopy)
            {
                if (_useSourceCopyDuringResolution)
                {
                    int toReturn;
                    if (_sourceCopyLookup.TryGetValue(sourceCopy, out toReturn))
                    {
                        return toReturn;
                    }
                    toReturn = _getNextCopy();
                    _sourceCopyLookup[sourceCopy] = toReturn;
                    return toReturn;
                }
                if (_copy == 0)
                {
                    _copy = _getNextCopy();
                }
                return _copy;
            }
        }

        public MNSchM1WFactory() : this("SchM1W")
        {}

        public MNSchM1WFactory(string xmlSegmentKey)
        {
            _xmlSegmentKey = xmlSegmentKey;
            // MN-W1 and MN-W2 share one group in single-copy mode, so their slots that are not
            // buffered all land on the same copy.
            AddGroup("MN-W1", "MN-W2");
        }

        public void AddGroup(bool useSourceCopyDuringResolution, params string[] formNameArgs)
        {
            var group = new FormGroup(useSourceCopyDuringResolution, () =>
                                                                         {
                                                                             _nextCopy++;
                                                                             return _nextCopy;
                                                                         });
            // Dictionary.Add throws on a name that is already registered in any group, case
            // ignored.
            formNameArgs.ForEach(f => _lookup.Add(f, group));
        }

        public void AddGroup(params string[] formNameArgs)
        {
            AddGroup(false, formNameArgs);
        }

        public override DataSlot CreateSlot(DataSlot destSlot, Tuple<Binding, IDataElement> data, int sequence,
            ISlotFactory parentFactory = null)
        {
            if (parentFactory == null)
            {
                throw new ArgumentNullException("parentFactory", "The CustomFormGroupSlotFactory requires a parent slot factory to use by default");
            }

            var slot = parentFactory.CreateSlot(destSlot, data, sequence, null);
            var source = data.Item2.Slot.Segments.ToArray()[2];
            FormGroup group;
            if (_lookup.TryGetValue(source.Id, out group))
            {
                var copy = source.Copy;

                if (source.Id == "MN-W2")
                {
                    // MN-W2 copies are shifted up by one for the buffered entries below, so MN-W2
                    // copy 1 is treated as copy 2; the group lookup at the end still uses the
                    // unshifted copy.
                    copy = copy + 1;
                }

                // Adjust for W-2.G and 1099 being placed with side car W-2 info
                if (destSlot.Id.Contains("W2StateTax"))
                {
                    // These checks return before the group lookup, so buffered entries never
                    // consume a group copy number.
                    _w2Nodes.Add(new Tuple<int, IDataElement, DataSlot, int>(data.Item2.Slot.LastSegment.OriginalElementGroup, data.Item2, ReplaceCopyOnSegment(slot, _xmlSegmentKey, copy), copy));
                    return null;
                }
                if (destSlot.Id.Contains("W2GAnd1099StateTax"))
                {
                    _w2GNodes.Add(new Tuple<int, IDataElement, DataSlot, int>(data.Item2.Slot.LastSegment.OriginalElementGroup, data.Item2, ReplaceCopyOnSegment(slot, _xmlSegmentKey, copy), copy));
                    return null;
                }
                if (destSlot.Id.Contains("BusnStateTax"))
                {
                    _busnStateTaxNodes.Add(new Tuple<int, IDataElement, DataSlot, int>(data.Item2.Slot.LastSegment.OriginalElementGroup, data.Item2, ReplaceCopyOnSegment(slot, _xmlSegmentKey, copy), copy));
                    return null;
                }
                // This branch covers a registered form whose slot is none of the three buffered
                // kinds.
                return ReplaceCopyOnSegment(slot, _xmlSegmentKey, group.GetCopy(source.Copy));
            }
            return slot;
        }

        public override void DoPostProcessing(DataSlotMappingNodeBuilder builder)
        {
            // Linq query to order W-2 nodes 1, 1, 1, 2, 2, 2, 3, 3, 3
            foreach (var node in _w2Nodes.OrderBy(t => t.Item4).ThenBy(t => t.Item1))
            {
                var slot = ReplaceCopyOnSegment(node.Item3, "SchM1W", 1);
                // Each copy reserves five W2StateTax repeats. Example: copy 2, group 3 gives 5 × 1
                // + 3 = 8, and groups 1 to 5 of a copy do not overlap the next copy.
                int copy = (5 * (node.Item4 - 1)) + node.Item1;
                slot = ReplaceCopyOnSegment(slot, "W2StateTax", copy);
                builder.Add(new DataElement(slot, node.Item2.Value, node.Item2, node.Item2.Order));
            }
            foreach (var node in _w2GNodes.OrderBy(t => t.Item4).ThenBy(t => t.Item1))
            {
                var slot = ReplaceCopyOnSegment(node.Item3, "SchM1W", 1);
                // This uses a stride of four, so copy 2, group 1 gives 4 × 1 + 1 = 5.
                int copy = (4 * (node.Item4 - 1)) + node.Item1;
                slot = ReplaceCopyOnSegment(slot, "W2GAnd1099StateTax", copy);
                builder.Add(new DataElement(slot, node.Item2.Value, node.Item2, node.Item2.Order));
            }
            foreach (var node in _busnStateTaxNodes.OrderBy(t => t.Item4).ThenBy(t => t.Item1))
            {
                var slot = ReplaceCopyOnSegment(node.Item3, "SchM1W", 1);
                // BusnStateTax also reserves four repeats per copy.
                int copy = (4 * (node.Item4 - 1)) + node.Item1;
                slot = ReplaceCopyOnSegment(slot, "BusnStateTax", copy);
                builder.Add(new DataElement(slot, node.Item2.Value, node.Item2, node.Item2.Order));
            }
            // Emptying the buffers keeps a later pass from adding these elements again.
            _w2Nodes.Clear();
            _w2GNodes.Clear();
            _busnStateTaxNodes.Clear();
        }
    }
}
