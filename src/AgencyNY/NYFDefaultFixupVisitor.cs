/*
 * Prunes the forms collection of a return so that it matches whether an extension is being filed.
 * The visitor resolves the forms node and every claimed FORM_TYPE under rtnHeader. If any type
 * equals 371, it keeps only the IT370PF and rtnHeader children; otherwise it drops the IT370PF
 * children and leaves the rest. Only the first resolved forms node is edited.
 */
using System.ComponentModel.Composition;
using System.Linq;
using Sollavo.Etl.Model;
using Sollavo.Etl.Taxes.Efiling.MeF.Model;

namespace Sollavo.Etl.AgencyNY
{
    [Export(typeof(IValueNodeVisitor<MefValueNode>))]
    [ExportMetadata("VisitorFactoryName", "MEF.NYF", IsMultiple = true)]
    [ExportMetadata("VisitorFactoryName", "MEF.NYF.EXT", IsMultiple = true)]
    [ExportMetadata("NodeLookupXPath", "ReturnState/ReturnDataState/processBO/composition/forms", IsMultiple = true)]
    public class NYFDefaultFixupVisitor : IValueNodeVisitor<MefValueNode>
    {
        private const string NYExtFormTypeValue = "371";
        private const string ExtFormId = "IT370PF";
        private const string rtnHeaderId = "rtnHeader";
        private static readonly DataSlot FormsLookup = DataSlot.Parse("ReturnState/ReturnDataState/processBO/composition/forms");
        private static readonly DataSlot FormTypeLookup = DataSlot.Parse("ReturnState/ReturnDataState/processBO/composition/forms/rtnHeader/FORM_TYPE/claimed");

        public string Name => "NYFDefaultFixupVisitor";

        public void Visit(MefValueNode node)
        {
            // Expects at least one forms node, because forms[0] is read in both branches below.
            var forms = node.Resolve<MefValueNode>(FormsLookup).ToList();
            var formTypeCheck = node.Resolve<MefValueNode>(FormTypeLookup).ToList().Any(formTypeNode => formTypeNode.Value.Equals(NYExtFormTypeValue));
            if (!formTypeCheck)
            {
                // ToList takes a snapshot of the children, so RemoveChild can run while the loop
                // walks the copy from the end. A child is matched when its slot id contains
                // IT370PF anywhere.
                var children = forms[0].Children.ToList();
                for (var i = children.Count - 1; i >= 0; i--)
                {
                    if (children[i].Slot.Id.Contains(ExtFormId))
                        forms[0].RemoveChild(children[i]);
                }
            }
            else
            {
                var targetNode = forms[0];
                var children = targetNode.Children.ToList();
                for (var i = children.Count - 1; i >= 0; i--)
                {
                    if (!children[i].Slot.Id.Contains(ExtFormId) && !children[i].Slot.Id.Contains(rtnHeaderId))
                        targetNode.RemoveChild(children[i]);
                }
            }
        }
    }
}
