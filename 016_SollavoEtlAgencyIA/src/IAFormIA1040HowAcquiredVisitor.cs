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
       
        private const string spouseOtherPath = "ReturnState/ReturnDataState/FormIA1040/Spouse/NetIncome/FormIA100/HowAcquired/Other";
        private const string primaryOtherPath = "ReturnState/ReturnDataState/FormIA1040/Primary/NetIncome/FormIA100/HowAcquired/Other";
        private const string spouseExplanationPath = "ReturnState/ReturnDataState/FormIA1040/Spouse/NetIncome/FormIA100/HowAcquired/Explanation";
        private const string primaryExplanationPath = "ReturnState/ReturnDataState/FormIA1040/Primary/NetIncome/FormIA100/HowAcquired/Explanation";
	
       /// <summary>
       /// Removes Other and Explanation children whose text is empty from each HowAcquired node,
       /// for spouse and primary.
       /// </summary>
       public void Visit(MefValueNode node)
        {
            var spouseOthernodes = ValueNodeResolver.Resolve<MefValueNode>(node, DataSlot.Parse(spouseOtherPath));
            var primaryOthernodes = ValueNodeResolver.Resolve<MefValueNode>(node, DataSlot.Parse(primaryOtherPath));
            var spouseExplanationnodes = ValueNodeResolver.Resolve<MefValueNode>(node, DataSlot.Parse(spouseExplanationPath));
            var primaryExplanationnodes = ValueNodeResolver.Resolve<MefValueNode>(node, DataSlot.Parse(primaryExplanationPath));
            var primary = ValueNodeResolver.Resolve<MefValueNode>(node, DataSlot.Parse("ReturnState/ReturnDataState/FormIA1040/Primary/NetIncome/FormIA100/HowAcquired/"));
            var spouse = ValueNodeResolver.Resolve<MefValueNode>(node, DataSlot.Parse("ReturnState/ReturnDataState/FormIA1040/Spouse/NetIncome/FormIA100/HowAcquired/"));
            
            // The i-th Other node is assumed to belong to the i-th HowAcquired node; the loop runs
            // over HowAcquired, so ElementAt throws if a HowAcquired node has no Other at the same
            // position.
            for (int i = 0; i < spouse.Count(); i++)
            {
                // Only an exactly empty string is removed; a value of "0" or "False" is kept,
                // unlike the other visitors.
                if(spouseOthernodes.ElementAt(i) != null && spouseOthernodes.ElementAt(i).Value.ToString() == "")
                {
                spouse.ElementAt(i).RemoveChild(spouseOthernodes.ElementAt(i));                
                }
            }

            for (int i = 0; i < primary.Count(); i++)
            {
                if(primaryOthernodes.ElementAt(i) != null && primaryOthernodes.ElementAt(i).Value.ToString() == "")
                {
                primary.ElementAt(i).RemoveChild(primaryOthernodes.ElementAt(i));                
                }
            }

            // Explanation nodes are matched to their HowAcquired parent by position in the same
            // way as the Other nodes above.
            for (int i = 0; i < spouse.Count(); i++)
            {
                if(spouseExplanationnodes.ElementAt(i) != null && spouseExplanationnodes.ElementAt(i).Value.ToString() == "")
                {
                spouse.ElementAt(i).RemoveChild(spouseExplanationnodes.ElementAt(i));                
                }
            }

            for (int i = 0; i < primary.Count(); i++)
            {
                if(primaryExplanationnodes.ElementAt(i) != null && primaryExplanationnodes.ElementAt(i).Value.ToString() == "")
                {
                primary.ElementAt(i).RemoveChild(primaryExplanationnodes.ElementAt(i));                
                }
            }

      }
    }
}
