using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Sollavo.Etl.Processing;

namespace Sollavo.Etl.AgencyXX
{
    /// <summary>
    /// Every repeated copy of these schedules is merged into copy 1 of the schedule, so the output
    /// holds a single schedule whose rows come from all source copies.
    /// </summary>
    [Export(typeof(ISlotFactory))]
    [ExportMetadata("SessionTargetId", "MEF.XX", IsMultiple = true)]
    [ExportMetadata("FactoryNameId", "Return/ReturnData/OtherExpensesSchedule", IsMultiple = true)]
    [ExportMetadata("FactoryNameId", "Return/ReturnData/OtherProfessionalFeesSchedule", IsMultiple = true)]
    [ExportMetadata("FactoryNameId", "Return/ReturnData/TaxesSchedule", IsMultiple = true)]
    [ExportMetadata("FactoryNameId", "Return/ReturnData/OtherIncomeSchedule2", IsMultiple = true)]
    [ExportMetadata("FactoryNameId", "Return/ReturnData/AccountingFeesSchedule", IsMultiple = true)]
    [ExportMetadata("FactoryNameId", "Return/ReturnData/LegalFeesSchedule", IsMultiple = true)]
    [ExportMetadata("FactoryNameId", "Return/ReturnData/ItemizedOtherCostsSchedule", IsMultiple = true)]
    public class Irs990OtherExpensesSchSlotFactory : CustomSlotFactoryBase
    {
        /// <summary>
        /// Tuple fields, in order: the original element group of the last source segment, the
        /// source element, the slot built by the parent factory, and the copy number of the third
        /// source segment.
        /// </summary>
        private readonly List<Tuple<int, IDataElement, DataSlot, int>> _otherExpensesSchNodes = new List<Tuple<int, IDataElement, DataSlot, int>>();

        private readonly List<Tuple<int, IDataElement, DataSlot, int>> _otherProfessionalSchNodes = new List<Tuple<int, IDataElement, DataSlot, int>>();

        private readonly List<Tuple<int, IDataElement, DataSlot, int>> _taxesSchNodes = new List<Tuple<int, IDataElement, DataSlot, int>>();

        private readonly List<Tuple<int, IDataElement, DataSlot, int>> _otherIncomeSch2Nodes = new List<Tuple<int, IDataElement, DataSlot, int>>();

        private readonly List<Tuple<int, IDataElement, DataSlot, int>> _accountingFeeNodes = new List<Tuple<int, IDataElement, DataSlot, int>>();

        private readonly List<Tuple<int, IDataElement, DataSlot, int>> _legalFeeNodes = new List<Tuple<int, IDataElement, DataSlot, int>>();

        private readonly List<Tuple<int, IDataElement, DataSlot, int>> _itemizedOtherCostNodes = new List<Tuple<int, IDataElement, DataSlot, int>>();

        /// <summary>
        /// Used to differentiate which data nodes should be aggregated
        /// </summary>
        /// <param name="destSlot">DataSlot created by established schema</param>
        /// <param name="data">Binding and data element</param>
        /// <param name="sequence">Sequence</param>
        /// <param name="parentFactory">ParentFactory that applies the Custom Factory</param>
        public override DataSlot CreateSlot(DataSlot destSlot, Tuple<Binding, IDataElement> data, int sequence, ISlotFactory parentFactory = null)
        {
            // parentFactory is used without a null check, so a call without a parent throws a
            // NullReferenceException.
            var slot = parentFactory.CreateSlot(destSlot, data, sequence, null);
            // Reads the copy number of the third segment of the source path; a path with fewer
            // than three segments throws here.
            var originalSegmentCopy = data.Item2.Slot.Segments.ToArray()[2].Copy;

            // These are substring tests checked in order, so an Id that contains more than one
            // schedule name goes to the first branch that matches.
            if (destSlot.Id.Contains("OtherExpensesSchedule"))
            {
                _otherExpensesSchNodes.Add(new Tuple<int, IDataElement, DataSlot, int>(data.Item2.Slot.LastSegment.OriginalElementGroup, data.Item2, slot, originalSegmentCopy));
                return null;//We don't have to return the original nodes if we are going to use the aggregate off of DataSlots from the model
            }

            if (destSlot.Id.Contains("OtherProfessionalFeesSchedule"))
            {
                _otherProfessionalSchNodes.Add(new Tuple<int, IDataElement, DataSlot, int>(data.Item2.Slot.LastSegment.OriginalElementGroup, data.Item2, slot, originalSegmentCopy));
                return null;//We don't have to return the original nodes if we are going to use the aggregate off of DataSlots from the model
            }

            // Any Id that contains "TaxesSchedule" matches here, including Ids where it appears
            // inside a longer name.
            if (destSlot.Id.Contains("TaxesSchedule"))
            {
                _taxesSchNodes.Add(new Tuple<int, IDataElement, DataSlot, int>(data.Item2.Slot.LastSegment.OriginalElementGroup, data.Item2, slot, originalSegmentCopy));
                return null;//We don't have to return the original nodes if we are going to use the aggregate off of DataSlots from the model
            }

            if (destSlot.Id.Contains("OtherIncomeSchedule2"))
            {
                _otherIncomeSch2Nodes.Add(new Tuple<int, IDataElement, DataSlot, int>(data.Item2.Slot.LastSegment.OriginalElementGroup, data.Item2, slot, originalSegmentCopy));
                return null;//We don't have to return the original nodes if we are going to use the aggregate off of DataSlots from the model
            }

            if (destSlot.Id.Contains("AccountingFeesSchedule"))
            {
                _accountingFeeNodes.Add(new Tuple<int, IDataElement, DataSlot, int>(data.Item2.Slot.LastSegment.OriginalElementGroup, data.Item2, slot, originalSegmentCopy));
                return null;//We don't have to return the original nodes if we are going to use the aggregate off of DataSlots from the model
            }

            if (destSlot.Id.Contains("LegalFeesSchedule"))
            {
                _legalFeeNodes.Add(new Tuple<int, IDataElement, DataSlot, int>(data.Item2.Slot.LastSegment.OriginalElementGroup, data.Item2, slot, originalSegmentCopy));
                return null;//We don't have to return the original nodes if we are going to use the aggregate off of DataSlots from the model
            }

            if (destSlot.Id.Contains("ItemizedOtherCostsSchedule"))
            {
                _itemizedOtherCostNodes.Add(new Tuple<int, IDataElement, DataSlot, int>(data.Item2.Slot.LastSegment.OriginalElementGroup, data.Item2, slot, originalSegmentCopy));
                return null;//We don't have to return the original nodes if we are going to use the aggregate off of DataSlots from the model
            }

            // Slots outside these schedules pass through unchanged and are not held for
            // post-processing.
            return slot;//return the original slot if the destSlot is not from these schedule types
        }

        /// <summary>
        /// Each schedule's held elements are sorted by source copy and then by original element
        /// group, so rows keep their source order once they are merged into copy 1.
        /// </summary>
        public override void DoPostProcessing(DataSlotMappingNodeBuilder builder)
        {
            //Aggregate the copy values on to each leaf node
            foreach (var t in _otherExpensesSchNodes.OrderBy(t => t.Item4).ThenBy(t => t.Item1))
            {
                // Every element is rewritten to copy 1 whatever copy it came from. For example,
                // source copies 1, 2 and 3 all end up in one OtherExpensesSchedule.
                var aggregateExpensesSchCopySlot = ReplaceCopyOnSegment(t.Item3, "OtherExpensesSchedule", 1);
                builder.Add(new DataElement(aggregateExpensesSchCopySlot, t.Item2.Value.ToString(), t.Item2,
                    t.Item2.Order));
            }

            //Aggregate the copy values on to each leaf node
            foreach (var t in _otherProfessionalSchNodes.OrderBy(t => t.Item4).ThenBy(t => t.Item1))
            {
                var aggregateProfesionalSchCopySlot = ReplaceCopyOnSegment(t.Item3, "OtherProfessionalFeesSchedule", 1);
                builder.Add(new DataElement(aggregateProfesionalSchCopySlot, t.Item2.Value.ToString(), t.Item2,
                    t.Item2.Order));
            }

            //Aggregate the copy values on to each leaf node
            foreach (var t in _taxesSchNodes.OrderBy(t => t.Item4).ThenBy(t => t.Item1))
            {
                var aggregateTaxesSchCopySlot = ReplaceCopyOnSegment(t.Item3, "TaxesSchedule", 1);
                builder.Add(new DataElement(aggregateTaxesSchCopySlot, t.Item2.Value.ToString(), t.Item2,
                    t.Item2.Order));
            }

            //Aggregate the copy values on to each leaf node
            foreach (var t in _otherIncomeSch2Nodes.OrderBy(t => t.Item4).ThenBy(t => t.Item1))
            {
                var aggregateIncomeSch2CopySlot = ReplaceCopyOnSegment(t.Item3, "OtherIncomeSchedule2", 1);
                builder.Add(new DataElement(aggregateIncomeSch2CopySlot, t.Item2.Value.ToString(), t.Item2,
                    t.Item2.Order));
            }

            //Aggregate the copy values on to each leaf node
            foreach (var t in _accountingFeeNodes.OrderBy(t => t.Item4).ThenBy(t => t.Item1))
            {
                var aggregateAccountingFeesSchCopySlot = ReplaceCopyOnSegment(t.Item3, "AccountingFeesSchedule", 1);
                builder.Add(new DataElement(aggregateAccountingFeesSchCopySlot, t.Item2.Value.ToString(), t.Item2,
                    t.Item2.Order));
            }

            //Aggregate the copy values on to each leaf node
            foreach (var t in _legalFeeNodes.OrderBy(t => t.Item4).ThenBy(t => t.Item1))
            {
                var aggregateLegalFeesSchCopySlot = ReplaceCopyOnSegment(t.Item3, "LegalFeesSchedule", 1);
                builder.Add(new DataElement(aggregateLegalFeesSchCopySlot, t.Item2.Value.ToString(), t.Item2,
                    t.Item2.Order));
            }

            //Aggregate the copy values on to each leaf node
            foreach (var t in _itemizedOtherCostNodes.OrderBy(t => t.Item4).ThenBy(t => t.Item1))
            {
                var aggregateItemizedCostsCopySlot = ReplaceCopyOnSegment(t.Item3, "ItemizedOtherCostsSchedule", 1);
                builder.Add(new DataElement(aggregateItemizedCostsCopySlot, t.Item2.Value.ToString(), t.Item2,
                    t.Item2.Order));
            }

            // Clearing after writing stops elements from one post-processing pass from being
            // written again on the next.
            _otherExpensesSchNodes.Clear();
            _otherProfessionalSchNodes.Clear();
            _taxesSchNodes.Clear();
            _otherIncomeSch2Nodes.Clear();
            _accountingFeeNodes.Clear();
            _legalFeeNodes.Clear();
            _itemizedOtherCostNodes.Clear();
        }
    }
}
