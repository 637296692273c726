/*
 * Swaps the output positions of two children inside each supplemental withholding entry, so that
 * the FromCTSchK1 value is written where the WagesSalariesTips value was, and the reverse.
 * CTFromCTSchK1Fixup runs for the MEF.CT.NONRES and MEF.CT.PART factories on FormCT1040NRPY, and
 * CTFromCTSchK1ResFixup runs for MEF.CT on FormCT1040. Both resolve every SupplementalWithholding
 * node below the visited node and change only OutputOrder, leaving values and tree shape
 * untouched.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using Sollavo.Etl.Model;
using Sollavo.Etl.Taxes.Efiling.MeF.Model;

namespace Sollavo.Etl.AgencyCT
{
    [Export (typeof (IValueNodeVisitor<MefValueNode>))]
    [ExportMetadata("VisitorFactoryName", "MEF.CT.NONRES", IsMultiple = true)]
    [ExportMetadata("VisitorFactoryName", "MEF.CT.PART", IsMultiple = true)]
    [ExportMetadata("NodeLookupXPath", @"ReturnState/ReturnDataState/FormCT1040NRPY/TaxWithheld/SupplementalWithholdings/SupplementalWithholding", IsMultiple = true)]
    public class CTFromCTSchK1Fixup : IValueNodeVisitor<MefValueNode>
    {
        private static readonly DataSlot Lookup = DataSlot.Parse("ReturnState/ReturnDataState/FormCT1040NRPY/TaxWithheld/SupplementalWithholdings/SupplementalWithholding");

        public string Name => "CTFromCTSchK1Fixup";

        public void Visit(MefValueNode node)
        {
            var resolvedElements = ValueNodeResolver.Resolve<MefValueNode>(node, Lookup);
            if (!resolvedElements.Any())
                return;
            foreach (var nodeResolved in resolvedElements)
            {
                // Matching is by substring of the slot id, so any child whose id contains
                // FromCTSchK1 counts. The query is not materialized and is evaluated again by Any
                // and First.
                var schKNodeList = nodeResolved.Children.Where(c => c.Slot.Id.Contains("FromCTSchK1")).Cast<MefValueNode>();
                if (!schKNodeList.Any())
                    continue;
                var wagesNodeList = nodeResolved.Children.Where(c => c.Slot.Id.Contains("WagesSalariesTips")).Cast<MefValueNode>();
                // Entries lacking either child are skipped, so a swap only happens when both
                // exist.
                if (!wagesNodeList.Any())
                    continue;
                var wageNode = wagesNodeList.First();
                var cTFromSchKNode = schKNodeList.First();
                // The old order is saved first because the next line overwrites it. With orders 3
                // and 5, the FromCTSchK1 child ends at 5 and the wages child at 3.
                var cTFromSchKNodeOldOutputOrder = cTFromSchKNode.OutputOrder;
                cTFromSchKNode.OutputOrder = wageNode.OutputOrder;
                wageNode.OutputOrder = cTFromSchKNodeOldOutputOrder;
            }
        }
    }

    [Export(typeof(IValueNodeVisitor<MefValueNode>))]
    [ExportMetadata("VisitorFactoryName", "MEF.CT", IsMultiple = true)]
    [ExportMetadata("NodeLookupXPath", @"ReturnState/ReturnDataState/FormCT1040/TaxWithheld/SupplementalWithholdings/SupplementalWithholding", IsMultiple = true)]
    public class CTFromCTSchK1ResFixup : IValueNodeVisitor<MefValueNode>
    {
        private static readonly DataSlot Lookup = DataSlot.Parse("ReturnState/ReturnDataState/FormCT1040/TaxWithheld/SupplementalWithholdings/SupplementalWithholding");

        public string Name => "CTFromCTSchK1ResFixup";

        public void Visit(MefValueNode node)
        {
            var resolvedElements = ValueNodeResolver.Resolve<MefValueNode>(node, Lookup);
            if (!resolvedElements.Any())
                return;
            foreach (var nodeResolved in resolvedElements)
            {
                var schKNodeList = nodeResolved.Children.Where(c => c.Slot.Id.Contains("FromCTSchK1")).Cast<MefValueNode>().ToList();
                if (schKNodeList.Count == 0)
                {
                    continue;
                }

                // FirstOrDefault combines the existence check and the pick into one step. Only the
                // first wages child found takes part in the swap, as does only the first
                // FromCTSchK1 child.
                var wageNode = nodeResolved.Children.Where(c => c.Slot.Id.Contains("WagesSalariesTips")).Cast<MefValueNode>().FirstOrDefault();
                if (wageNode == null)
                {
                    continue;
                }
                var cTFromSchKNode = schKNodeList.First();
                var ctFromSchKNodeOldOutputOrder = cTFromSchKNode.OutputOrder;
                cTFromSchKNode.OutputOrder = wageNode.OutputOrder;
                wageNode.OutputOrder = ctFromSchKNodeOldOutputOrder;
            }
        }
    }
}
