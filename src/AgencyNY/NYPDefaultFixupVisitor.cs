/*
 * Trims the forms collection of a return to either its default filing or its extension filing.
 * Visit resolves the forms node, every rtnHeader under it and each header's claimed FORM_TYPE,
 * then checks whether any type is 371. Without 371, it removes each header whose type is not 204
 * and every IT204LL child. With 371, it removes each header whose type is not 371 and every child
 * that is neither IT370PF nor a rtnHeader. Only the first forms node is changed.
 */
using System;
using System.Linq;
using System.ComponentModel.Composition;
using Sollavo.Etl.Model;
using Sollavo.Etl.Taxes.Efiling.MeF.Model;

namespace Sollavo.Etl.AgencyNY
{
    [Export(typeof(IValueNodeVisitor<MefValueNode>))]
    [ExportMetadata("VisitorFactoryName", "MEF.NYP", IsMultiple = true)]
    [ExportMetadata("VisitorFactoryName", "MEF.NYP.EXT", IsMultiple = true)]
    [ExportMetadata("NodeLookupXPath", "ReturnState/ReturnDataState/processBO/composition/forms", IsMultiple = true)]
    public class NYPDefaultFixupVisitor : IValueNodeVisitor<MefValueNode>
    {
        private const string DefaultFormTypeValue = "204";
        private const string DefaultFormId = "IT204";

        private const string LLFormTypeValue = "244";
        private const string NYLLFormId = "IT204LL";

        private const string NYExtensionFormTypeValue = "371";
        private const string ExtFormId = "IT370PF";

        private const string rtnHeaderId = "rtnHeader";
        private const string FormTypeID = "FORM_TYPE";

        private static readonly DataSlot FormsLookup = DataSlot.Parse("ReturnState/ReturnDataState/processBO/composition/forms");
        private static readonly DataSlot RtnHeaderLookup = DataSlot.Parse("ReturnState/ReturnDataState/processBO/composition/forms/rtnHeader");
        private static readonly DataSlot FormTypeLookup = DataSlot.Parse("ReturnState/ReturnDataState/processBO/composition/forms/rtnHeader/FORM_TYPE/claimed");

        public string Name => "NYPDefaultFixupVisitor";
        public void Visit(MefValueNode node)
        {
            var forms = node.Resolve<MefValueNode>(FormsLookup).ToList();  // Resolve Forms node
            var rtnHeaders = node.Resolve<MefValueNode>(RtnHeaderLookup).ToList();  // Resolve RtnHeader node
            var formTypes = node.Resolve<MefValueNode>(FormTypeLookup).ToList();  // Resolve FormType node
            var formTypeCheck = formTypes.Any(formTypeNode => formTypeNode.Value.Equals(NYExtensionFormTypeValue));  // To check whether the extension form type is present or not

            // To delete rtnHeader, FormType child nodes respectively
            if (!formTypeCheck)
            {
                // Pairs formTypes[i] with rtnHeaders[i], so both lookups must return one entry per
                // header in the same order. Example: with types 204 then 244, only the second
                // header is removed.
                for (var i = 0; i < formTypes.Count; i++)
                {
                    if (formTypes[i].Value.ToString() != DefaultFormTypeValue)
                        forms[0].RemoveChild(rtnHeaders[i]);
                }
                var children = forms[0].Children.ToList();
                for (var i = children.Count - 1; i >= 0; i--)
                {
                    if (children[i].Slot.Id.Contains(NYLLFormId))
                        forms[0].RemoveChild(children[i]);
                }
            }
            else
            {
                for (var i = 0; i < formTypes.Count; i++)
                {
                    if (formTypes[i].Value.ToString() != NYExtensionFormTypeValue)
                        forms[0].RemoveChild(rtnHeaders[i]);
                }
                // The snapshot is taken after the header removals, so headers already dropped are
                // not visited again. Surviving rtnHeader children are kept by the rtnHeader test
                // in the condition below.
                var children = forms[0].Children.ToList();
                for (var i = children.Count - 1; i >= 0; i--)
                {
                    if (!children[i].Slot.Id.Contains(ExtFormId) && !children[i].Slot.Id.Contains(rtnHeaderId))
                        forms[0].RemoveChild(children[i]);
                }
            }
        }
    }
}
