using System.Linq;
using System.ComponentModel.Composition;
using Sollavo.Etl.Model;
using Sollavo.Etl.Taxes.Efiling.MeF.Model;

namespace Sollavo.Etl.AgencyCT
{
    /// <summary>
    /// Registered for both resident and nonresident factories, against the same schedule node.
    /// </summary>
    [Export(typeof(IValueNodeVisitor<MefValueNode>))]
    [ExportMetadata("VisitorFactoryName", "MEF.NJ", IsMultiple = true)]
    [ExportMetadata("NodeLookupXPath", "ReturnState/ReturnDataState/SchCBTK1", IsMultiple = true)]
    [ExportMetadata("VisitorFactoryName", "MEF.NJ.NONRES", IsMultiple = true)]
    public class CTFromCTSchK1Fixup : IValueNodeVisitor<MefValueNode>
    {
        public string Name
        {
            get { return "NJSchCBTK1BeginningEndFixUp"; }
        }

        public void Visit(MefValueNode node)
        {
            var nodesBeginning = ValueNodeResolver.Resolve<MefValueNode>(node, BeginningLookup);
            var nodesEnding = ValueNodeResolver.Resolve<MefValueNode>(node, EndingLookup);

            // Pairs are matched by index, so any count mismatch or empty side leaves all orders
            // untouched rather than pairing the wrong entries.
            if (!nodesBeginning.Any() || !nodesEnding.Any() || nodesBeginning.Count() != nodesEnding.Count()) 
            {
                return;  
            }


            for (var i = 0; i < nodesEnding.Count(); i++) 
            {
                var beginningOrder = nodesEnding.ElementAt(i).OutputOrder;
                // Each beginning node gets its matching ending node's OutputOrder minus one, so it
                // is written just before it; e.g. ending order 40 gives beginning 39. Pairing is
                // by position only.
                nodesBeginning.ElementAt(i).OutputOrder = --beginningOrder;
            }
        }

        private static readonly DataSlot BeginningLookup = DataSlot.Parse("ReturnState/ReturnDataState/SchCBTK1/Beginningbalance");
        private static readonly DataSlot EndingLookup = DataSlot.Parse("ReturnState/ReturnDataState/SchCBTK1/EndingBalance");
    }
}
