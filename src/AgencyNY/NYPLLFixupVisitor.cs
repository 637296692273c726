/*
 * Reduces the forms collection to the IT204LL filing. Visit first removes each rtnHeader whose
 * claimed FORM_TYPE is not 244. It then removes every remaining child of the first forms node
 * whose slot id contains neither IT204LL nor rtnHeader. The header step runs first, so the second
 * pass snapshots only the surviving headers.
 */
using System;
using System.Linq;
using System.ComponentModel.Composition;
using Sollavo.Etl.Model;
using Sollavo.Etl.Taxes.Efiling.MeF.Model;

namespace Sollavo.Etl.AgencyNY
{
    [Export(typeof(IValueNodeVisitor<MefValueNode>))]
    [ExportMetadata("VisitorFactoryName", "MEF.NYP.LLC", IsMultiple = true)]
    [ExportMetadata("NodeLookupXPath", "ReturnState/ReturnDataState/processBO/composition/forms", IsMultiple = true)]
    public class NYPLLFixupVisitor : IValueNodeVisitor<MefValueNode>
    {
        private const string LLFormTypeValue = "244";
        private static readonly DataSlot formsLookup = DataSlot.Parse("ReturnState/ReturnDataState/processBO/composition/forms");
        private static readonly DataSlot rtnHeaderLookup = DataSlot.Parse("ReturnState/ReturnDataState/processBO/composition/forms/rtnHeader");
        private static readonly DataSlot LLFormTypeLookup = DataSlot.Parse("ReturnState/ReturnDataState/processBO/composition/forms/rtnHeader/FORM_TYPE/claimed");

        public string Name => "NYPLLFixupVisitor";
        public void Visit(MefValueNode node)
        {
            var targetForms = node.Resolve<MefValueNode>(formsLookup).ToList();  // Resolve Forms node
            var targetRtnHeaders = node.Resolve<MefValueNode>(rtnHeaderLookup).ToList();  // Resolve RtnHeader node
            var targetLLFormTypes = node.Resolve<MefValueNode>(LLFormTypeLookup).ToList();  // Resolve FormType node

            // To delete rtnHeader, FormType child nodes respectively
            for (var i = 0; i < targetLLFormTypes.Count; i++)
            {
                // Index i of the form types is taken to belong to index i of the headers. With
                // types 204 then 244, only the first header is removed.
                if (targetLLFormTypes[i].Value.ToString() != LLFormTypeValue)
                    targetForms[0].RemoveChild(targetRtnHeaders[i]);
            }

            var children = targetForms[0].Children.ToList();
            for (var i = children.Count - 1; i >= 0; i--)
            {
                if (!children[i].Slot.Id.Contains("IT204LL") && !children[i].Slot.Id.Contains("rtnHeader"))
                    targetForms[0].RemoveChild(children[i]);
            }
        }
    }
}
