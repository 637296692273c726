/*
 * Exported through MEF composition under the "MEF.LA.NONRES" factory name, this visitor resolves
 * every FederalAGIResident node under Schedule E from the visited node and detaches each one from
 * its parent.
 */
using System.ComponentModel.Composition;
using System.Linq;
using Sollavo.Etl.Model;
using Sollavo.Etl.Taxes.Efiling.MeF.Model;

namespace Sollavo.Etl.AgencyLA
{
    [Export(typeof(IValueNodeVisitor<MefValueNode>))]
    [ExportMetadata("VisitorFactoryName", "MEF.LA.NONRES", IsMultiple = true)]
    [ExportMetadata("NodeLookupXPath", "ReturnState/ReturnDataState/SchE/FederalAGIResident", IsMultiple = true)]
    // Delete the federal AGI resident nodes.
    public class LAFederalAGIResidentVisitor : IValueNodeVisitor<MefValueNode> 
	{
		public string Name => "LAFederalAGIResidentVisitor";

        private static readonly DataSlot Lookup =
            DataSlot.Parse($"ReturnState/ReturnDataState/SchE/FederalAGIResident");

		public void Visit(MefValueNode node)
		{
		    // The matches are copied into a list first, so the removals below work on a fixed
		    // snapshot rather than on the resolver's live results.
		    var nodes = ValueNodeResolver.Resolve(node, Lookup).ToList();
            if( !nodes.Any() ) 
			{
				return;
			}
			for (int instance = 0; instance < nodes.Count; instance++)
			{
			    nodes[instance].Parent.RemoveChild(nodes[instance]);
			}
		}
	}
}
