/*
 * Places each beginning-balance node under SchCBTK1 immediately before its matching ending-balance
 * node in output order. MEF exports it as a node visitor for two NJ factory names and the SchCBTK1
 * node path.
 */
using System.ComponentModel.Composition;
using System.Linq;
using Sollavo.Etl.Model;
using Sollavo.Etl.Taxes.Efiling.MeF.Model;

namespace Sollavo.Etl.AgencyNJ
{
    [Export(typeof(IValueNodeVisitor<MefValueNode>))]
    [ExportMetadata("VisitorFactoryName", "MEF.NJ", IsMultiple = true)]
    [ExportMetadata("VisitorFactoryName", "MEF.NJ.NONRES", IsMultiple = true)]
    [ExportMetadata("NodeLookupXPath", @"ReturnState/ReturnDataState/SchCBTK1", IsMultiple = true)]
    public class CTFromCTSchK1Fixup : IValueNodeVisitor<MefValueNode>
    {
        public string Name { get { return "NJSchCBTK1BeginningEndFixUp"; } }
        private static readonly DataSlot BeginningLookup =
            DataSlot.Parse(@"ReturnState/ReturnDataState/SchCBTK1/Beginningbalance");
        private static readonly DataSlot EndingLookup =
            DataSlot.Parse(@"ReturnState/ReturnDataState/SchCBTK1/EndingBalance");

        public void Visit(MefValueNode node)
        {
            var beginningbalanceNode = ValueNodeResolver.Resolve(node, BeginningLookup);
            var endingbalanceNode = ValueNodeResolver.Resolve(node, EndingLookup);
            // Nodes are paired by position, so the visitor changes nothing when either list is
            // empty or the counts differ.
            if (!beginningbalanceNode.Any() || !endingbalanceNode.Any() ||
                beginningbalanceNode.Count() != endingbalanceNode.Count())
            {
                return;
            }
            for (int i = 0; i < endingbalanceNode.Count(); i++)
            {
                // The i-th beginning node takes the i-th ending node's order minus one; for
                // example, an ending order of 40 gives 39.
                beginningbalanceNode.ElementAt(i).OutputOrder = endingbalanceNode.ElementAt(i).OutputOrder - 1;
            }
        }
    }
}
