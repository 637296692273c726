/*
 * Holds back dependent and IT214 household elements under processBO, and passes every other
 * element through with the parent factory's slot. CreateSlot sorts elements by their destination
 * id into two lists, keyed by original element group and source copy, and returns null for both
 * kinds so they wait for post-processing. DoPostProcessing writes the dependents as built, in
 * group order. It then renumbers household rows into consecutive IT214HSHLD copies under the first
 * IT214 copy, and clears both lists.
 */
using System.ComponentModel.Composition;
using System.Linq;
using System;
using System.Collections.Generic;
using Sollavo.Etl.Processing;
using Sollavo.Etl.Model;

namespace Sollavo.Etl.AgencyNY
{
    [Export(typeof(ISlotFactory))]
    [ExportMetadata("SessionTargetId", "MEF.NYP", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.NYP.EXT", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.NYP.LLC", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.NYP.NYC", IsMultiple = true)]
    [ExportMetadata("FactoryNameId", "ReturnState/ReturnDataState/processBO/", IsMultiple = true)]
    public class NYDependentAndHSHLDSlotFactory : CustomSlotFactoryBase
    {
        #region Fields 
        /// <summary>
        /// dependent nodes across one or multiple forms in NY returns
        /// </summary>
        private readonly List<Tuple<int, IDataElement, DataSlot, int>> _dependentNodes = new List<Tuple<int, IDataElement, DataSlot, int>>();

        /// <summary>
        /// household nodes across one or multiple forms in NY returns
        /// </summary>
        private readonly List<Tuple<int, IDataElement, DataSlot, int>> _houseHoldNodes = new List<Tuple<int, IDataElement, DataSlot, int>>();
        #endregion Fields

        #region Methods 
        /// <summary>
        /// Unlike the sequence-keyed factories, the first tuple item here is the element's original
        /// element group, and the fourth is the copy number of source segment index 2.
        /// </summary>
        public override DataSlot CreateSlot(DataSlot destSlot, Tuple<Binding, IDataElement> data, int sequence, ISlotFactory parentFactory = null)
        {
            var slot = parentFactory.CreateSlot(destSlot, data, sequence);

            var segments = data.Item2.Slot.Segments.ToArray();
            var itemCopy = segments[2].Copy;

            // The dependent test runs first, so an id containing both "dependent" and "IT214HSHLD"
            // goes only to the dependent list.
            if (destSlot.Id.Contains("dependent"))
            {
                _dependentNodes.Add(new Tuple<int, IDataElement, DataSlot, int>(data.Item2.Slot.LastSegment.OriginalElementGroup, data.Item2, slot, itemCopy));
                return null;
            }
            if (destSlot.Id.Contains("IT214HSHLD"))
            {
                _houseHoldNodes.Add(new Tuple<int, IDataElement, DataSlot, int>(data.Item2.Slot.LastSegment.OriginalElementGroup, data.Item2, slot, itemCopy));
                return null;
            }
            return slot;
        }

        public override void DoPostProcessing(DataSlotMappingNodeBuilder builder)
        {
            // LINQ OrderBy is stable, so dependents sharing a group keep the order in which
            // CreateSlot received them.
            foreach (var item in _dependentNodes.OrderBy(t => t.Item1))
            {
                builder.Add(new DataElement(item.Item3, item.Item2.Value, item.Item2, item.Item2.Order));
            }

            // Tuple equality compares values, so Distinct and IndexOf work on (copy, group) pairs.
            // For example, pairs (1,2), (1,1), (2,1) sort to (1,1), (1,2), (2,1), which become
            // IT214HSHLD copies 1, 2 and 3.
            var houseHoldRows = _houseHoldNodes.Select(t => Tuple.Create(t.Item4, t.Item1)).Distinct().OrderBy(r => r.Item1).ThenBy(r => r.Item2).ToList();
            foreach (var item in _houseHoldNodes.OrderBy(t => t.Item4).ThenBy(t => t.Item1))
            {
                // Every household row is moved under IT214 copy 1, whatever copy it came from.
                var houseHoldSlot = ReplaceCopyOnSegment(item.Item3, "IT214", 1);
                // Each row takes its place in that order as its copy under IT214HSHLD, so two rows
                // from different copies with the same group stay apart.
                houseHoldSlot = ReplaceCopyOnSegment(houseHoldSlot, "IT214HSHLD", houseHoldRows.IndexOf(Tuple.Create(item.Item4, item.Item1)) + 1);

                builder.Add(new DataElement(houseHoldSlot, item.Item2.Value, item.Item2, item.Item2.Order));
            }

            // Both lists are emptied only after all stored nodes have been handed to the builder.
            _dependentNodes.Clear();
            _houseHoldNodes.Clear();
        }
        #endregion Methods
    }
}
