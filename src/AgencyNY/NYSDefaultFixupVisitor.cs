/*
 * Keeps or drops the CT5 and CT54 extension forms depending on whether an extension is being
 * filed. The visitor reads every claimed FORM_TYPE under CTRtnHeader. If any type is 455 or 457,
 * every child of the first forms node except CT5, CT54 and CTRtnHeader is removed; otherwise only
 * CT5 and CT54 are removed. Children are identified by an exact, case-insensitive match on one
 * path segment rather than by a substring test.
 */
using System;
using System.Linq;
using System.ComponentModel.Composition;
using Sollavo.Etl.Model;
using Sollavo.Etl.Taxes.Efiling.MeF.Model;

namespace Sollavo.Etl.AgencyNY
{
    [Export(typeof(IValueNodeVisitor<MefValueNode>))]
    [ExportMetadata("VisitorFactoryName", "MEF.NYS", IsMultiple = true)]
    [ExportMetadata("VisitorFactoryName", "MEF.NYS.EXT", IsMultiple = true)]
    [ExportMetadata("NodeLookupXPath", "ReturnState/ReturnDataState/processBO/composition/forms", IsMultiple = true)]
    public class NYSDefaultFixupVisitor : IValueNodeVisitor<MefValueNode>
    {
        private const string NyExtensionFormTypeValue1 = "455";
        private const string NyExtensionFormTypeValue2 = "457";
        private const string NycityExtFormId = "CT54";
        private const string NyStateExtFormId = "CT5";
        private const string RtnHeaderId = "CTRtnHeader";
        /// <summary>
        /// The forms path has five segments, at indices 0 to 4, so index 5 of a child's slot is the
        /// child's own name, e.g. CT5 in .../composition/forms/CT5.
        /// </summary>
        private const int FormSlotIndex = 5;
        private static readonly DataSlot FormsLookup = DataSlot.Parse("ReturnState/ReturnDataState/processBO/composition/forms");
        private static readonly DataSlot FormTypeLookup = DataSlot.Parse("ReturnState/ReturnDataState/processBO/composition/forms/CTRtnHeader/FORM_TYPE/claimed");

        public string Name => "NYSDefaultFixupVisitor";

        public void Visit(MefValueNode node)
        {
            var forms = node.Resolve<MefValueNode>(FormsLookup).ToList();  // Resolve Forms node
            var formTypeCheck = node.Resolve<MefValueNode>(FormTypeLookup).ToList().Any(
                formTypeNode => formTypeNode.Value.Equals(NyExtensionFormTypeValue1) || formTypeNode.Value.Equals(NyExtensionFormTypeValue2));
            var targetNode = forms[0];
            var children = targetNode.Children.ToList();

            for (var i = children.Count - 1; i >= 0; i--)
            {
                var slotFormId = children[i].Slot.Segments.ElementAt(FormSlotIndex).Id;
                // Exact matching keeps CT54 and CT5 apart, which a substring test on CT5 would
                // not.
                var cityExtFormCheck = slotFormId.Equals(NycityExtFormId, StringComparison.OrdinalIgnoreCase);
                var stateExtFormCheck = slotFormId.Equals(NyStateExtFormId, StringComparison.OrdinalIgnoreCase);
                var rtnHeaderFormCheck = slotFormId.Equals(RtnHeaderId, StringComparison.OrdinalIgnoreCase);

                if (formTypeCheck)
                {
                    if (!cityExtFormCheck && !stateExtFormCheck && !rtnHeaderFormCheck)
                        targetNode.RemoveChild(children[i]);
                }
                else if ((cityExtFormCheck || stateExtFormCheck) && !rtnHeaderFormCheck)
                {
                    targetNode.RemoveChild(children[i]);
                }
            }
        }
    }
}
