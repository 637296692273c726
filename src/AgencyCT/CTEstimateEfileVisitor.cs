/*
 * Prunes estimated payment vouchers from a MeF value tree so that each of four estimate e-file
 * targets keeps only the vouchers for its own segment. The base Visit resolves every node under
 * ReturnState/FinancialTransaction/EstimatedPayments. It compares the id of the third segment slot
 * of each node's original root slot with the id passed in, and detaches every node that differs
 * from its parent. Each exported subclass is registered under one of the factory names
 * MEF.CTC.Est1 to MEF.CTC.Est4 and passes one fixed id, CTES-2 to CTES-5 in that order, the same
 * pairing CTCEstEfileSubIdSlotFactory uses for submission ids.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using Sollavo.Etl.Model;
using Sollavo.Etl.Taxes.Efiling.MeF.Model;

namespace Sollavo.Etl.AgencyCT
{
    public class CTEstimateEfileVisitor
    {
        private static readonly DataSlot Lookup = DataSlot.Parse("ReturnState/FinancialTransaction/EstimatedPayments");
        
        protected void Visit(MefValueNode node, string id)
        {
            var resolvedElements = ValueNodeResolver.Resolve<MefValueNode>(node, Lookup);

            var estEfileVouchers = resolvedElements.ToList();
            // With no voucher under the node there is nothing to prune, and the tree is left as it
            // is.
            if (!estEfileVouchers.Any()) return;

            // The list is built with ToList before any removal, so detaching children cannot
            // change the sequence being filtered. The comparison is an ordinal, case-sensitive
            // string match, and the index [2] throws if the original slot has fewer than three
            // segment slots.
            var nodesToRemove = estEfileVouchers.Where(n => !n.Element.RootOriginal.Slot.SegmentSlots.ToArray()[2].LastSegment.Id.Equals(id)).ToList();

            for (var c = 0; c < nodesToRemove.Count(); c++)
            {
                nodesToRemove[c].Parent.RemoveChild(nodesToRemove[c]);
            }
            estEfileVouchers.Clear();
            nodesToRemove.Clear();
        }
    }

    [Export(typeof(IValueNodeVisitor<MefValueNode>))]
    [ExportMetadata("VisitorFactoryName", "MEF.CTC.Est1", IsMultiple = true)]
    [ExportMetadata("NodeLookupXPath", @"ReturnState/FinancialTransaction/EstimatedPayments", IsMultiple = true)]
    public class CTEstimateEfile1Visitor : CTEstimateEfileVisitor, IValueNodeVisitor<MefValueNode>
    {
        /// <summary>
        /// For target MEF.CTC.Est1, vouchers whose third original segment is CTES-2 survive and all
        /// others are removed.
        /// </summary>
        private const string TargetSegmentId = "CTES-2";
        public string Name => "CTEstimateEfile1Visitor";

        public void Visit(MefValueNode node)
        {
            Visit(node, TargetSegmentId);
        }
    }

    [Export(typeof(IValueNodeVisitor<MefValueNode>))]
    [ExportMetadata("VisitorFactoryName", "MEF.CTC.Est2", IsMultiple = true)]
    [ExportMetadata("NodeLookupXPath", @"ReturnState/FinancialTransaction/EstimatedPayments", IsMultiple = true)]
    public class CTEstimateEfile2Visitor : CTEstimateEfileVisitor, IValueNodeVisitor<MefValueNode>
    {
        private const string TargetSegmentId = "CTES-3";
        public string Name => "CTEstimateEfile2Visitor";

        public void Visit(MefValueNode node)
        {
            Visit(node, TargetSegmentId);
        }
    }

    [Export(typeof(IValueNodeVisitor<MefValueNode>))]
    [ExportMetadata("VisitorFactoryName", "MEF.CTC.Est3", IsMultiple = true)]
    [ExportMetadata("NodeLookupXPath", @"ReturnState/FinancialTransaction/EstimatedPayments", IsMultiple = true)]
    public class CTEstimateEfile3Visitor : CTEstimateEfileVisitor, IValueNodeVisitor<MefValueNode>
    {
        private const string TargetSegmentId = "CTES-4";
        public string Name => "CTEstimateEfile3Visitor";

        public void Visit(MefValueNode node)
        {
            Visit(node, TargetSegmentId);
        }
    }

    [Export(typeof(IValueNodeVisitor<MefValueNode>))]
    [ExportMetadata("VisitorFactoryName", "MEF.CTC.Est4", IsMultiple = true)]
    [ExportMetadata("NodeLookupXPath", @"ReturnState/FinancialTransaction/EstimatedPayments", IsMultiple = true)]
    public class CTEstimateEfile4Visitor : CTEstimateEfileVisitor, IValueNodeVisitor<MefValueNode>
    {
        private const string TargetSegmentId = "CTES-5";
        public string Name => "CTEstimateEfile4Visitor";

        public void Visit(MefValueNode node)
        {
            Visit(node, TargetSegmentId);
        }
    }
}
