/*
 * Removes Other and Explanation children under FormIA100 HowAcquired, for primary and spouse, when
 * the string form of their value is exactly empty. Visit resolves the four paths from the visited
 * node and then runs one identical loop per path. Each loop detaches a matching node from its own
 * parent.
 */
using System.ComponentModel.Composition;
using System.Linq;
using Sollavo.Etl.Model;
using Sollavo.Etl.Taxes.Efiling.MeF.Model;

namespace Sollavo.Etl.AgencyIA
{
    [Export(typeof(IValueNodeVisitor<MefValueNode>))]
    [ExportMetadata("VisitorFactoryName", "MEF.IA", IsMultiple = true)]
    [ExportMetadata("NodeLookupXPath", "ReturnState/ReturnDataState/FormIA1040/Primary/NetIncome/FormIA100/HowAcquired",IsMultiple = true) ]
    [ExportMetadata("NodeLookupXPath", "ReturnState/ReturnDataState/FormIA1040/Spouse/NetIncome/FormIA100/HowAcquired",IsMultiple = true) ]  
    public class IAFormIA1040HowAcquiredVisitor : IValueNodeVisitor<MefValueNode>
    {  
        public string Name => "IAFormIA1040HowAcquiredVisitor";
       
        /// <summary>
        /// These paths are parsed again on every Visit call rather than cached.
        /// </summary>
        private const string spouseOtherPath = "ReturnState/ReturnDataState/FormIA1040/Spouse/NetIncome/FormIA100/HowAcquired/Other";
        private const string primaryOtherPath = "ReturnState/ReturnDataState/FormIA1040/Primary/NetIncome/FormIA100/HowAcquired/Other";
        private const string spouseExplanationPath = "ReturnState/ReturnDataState/FormIA1040/Spouse/NetIncome/FormIA100/HowAcquired/Explanation";
        private const string primaryExplanationPath = "ReturnState/ReturnDataState/FormIA1040/Primary/NetIncome/FormIA100/HowAcquired/Explanation";
	
       public void Visit(MefValueNode node)
        {
            // Each result is read through Count and ElementAt by index in the loops below.
            var spouseOthernodes = ValueNodeResolver.Resolve<MefValueNode>(node, DataSlot.Parse(spouseOtherPath));
            var primaryOthernodes = ValueNodeResolver.Resolve<MefValueNode>(node, DataSlot.Parse(primaryOtherPath));
            var spouseExplanationnodes = ValueNodeResolver.Resolve<MefValueNode>(node, DataSlot.Parse(spouseExplanationPath));
            var primaryExplanationnodes = ValueNodeResolver.Resolve<MefValueNode>(node, DataSlot.Parse(primaryExplanationPath));
            
            // Each Other node is removed from its own HowAcquired parent, so a HowAcquired node
            // without an Other child is passed over.
            for (int i = 0; i < spouseOthernodes.Count(); i++)
            {
                // Only an exact empty string counts as blank: a single space or "0" is kept. A
                // non-null element must have a non-null Value.
                if(spouseOthernodes.ElementAt(i) != null && spouseOthernodes.ElementAt(i).Value.ToString() == "")
                {
                // Removal goes through the node's own Parent, not through the visited node.
                spouseOthernodes.ElementAt(i).Parent.RemoveChild(spouseOthernodes.ElementAt(i));                
                }
            }

            // The primary Other loop follows the same rule as the spouse loop. Each removal stands
            // alone, so the order of the loops does not change the outcome.
            for (int i = 0; i < primaryOthernodes.Count(); i++)
            {
                if(primaryOthernodes.ElementAt(i) != null && primaryOthernodes.ElementAt(i).Value.ToString() == "")
                {
                primaryOthernodes.ElementAt(i).Parent.RemoveChild(primaryOthernodes.ElementAt(i));                
                }
            }

            // Explanation nodes are removed from their own HowAcquired parent in the same way as
            // the Other nodes above.
            for (int i = 0; i < spouseExplanationnodes.Count(); i++)
            {
                // Same blank test as the Other loops: only an exact empty string is removed.
                if(spouseExplanationnodes.ElementAt(i) != null && spouseExplanationnodes.ElementAt(i).Value.ToString() == "")
                {
                spouseExplanationnodes.ElementAt(i).Parent.RemoveChild(spouseExplanationnodes.ElementAt(i));                
                }
            }

            // Primary Explanation nodes get the same treatment as the spouse ones.
            for (int i = 0; i < primaryExplanationnodes.Count(); i++)
            {
                if(primaryExplanationnodes.ElementAt(i) != null && primaryExplanationnodes.ElementAt(i).Value.ToString() == "")
                {
                primaryExplanationnodes.ElementAt(i).Parent.RemoveChild(primaryExplanationnodes.ElementAt(i));                
                }
            }

      }
    }
}
