using System;
using System.ComponentModel.Composition;
using System.Linq;
using Sollavo.Etl.Model;
using Sollavo.Etl.Taxes.Efiling.MeF.Model;

namespace Sollavo.Etl.AgencyNY
{
    /// <summary>
    /// Removes forms from NYC returns depending on the return's form type.
    /// </summary>
    [Export(typeof(IValueNodeVisitor<MefValueNode>))]
    [ExportMetadata("VisitorFactoryName", "MEF.NYC", IsMultiple = true)]
    [ExportMetadata("VisitorFactoryName", "MEF.NYC.EXT", IsMultiple = true)]
    [ExportMetadata("NodeLookupXPath", "ReturnState/ReturnDataState/processBO/composition/forms", IsMultiple = true)]
    public class NYCDefaultFixupVisitor : IValueNodeVisitor<MefValueNode>
    {
        #region Fields
        /// <summary>
        /// NY Form Type == NYC Extender
        /// </summary>
        // ReSharper disable once InconsistentNaming
        private const string NyExtensionFormTypeValue = "455";

        /// <summary>
        /// NY-Extension Form Id
        /// </summary>
        // ReSharper disable once InconsistentNaming
        private const string ExtFormId = "CT5";

        // ReSharper disable once InconsistentNaming
        private const string RtnHeaderId = "CTRtnHeader";

        /// <summary>
        /// Zero-based segment index of the form id in a child slot:
        /// ReturnState/ReturnDataState/processBO/composition/forms/&lt;form&gt;.
        /// </summary>
        private const int FormSlotIndex = 5;

        private static readonly DataSlot FormsLookup = DataSlot.Parse("ReturnState/ReturnDataState/processBO/composition/forms");
        private static readonly DataSlot FormTypeLookup = DataSlot.Parse("ReturnState/ReturnDataState/processBO/composition/forms/CTRtnHeader/FORM_TYPE/claimed");
        #endregion Fields

        #region Properties 
        public string Name { get { return "NYCDefaultFixupVisitor"; } }
        #endregion Properties

        #region Methods
        public void Visit(MefValueNode node)
        {
            // Assumes that the forms node exists; forms[0] is used without a check.
            var forms = node.Resolve<MefValueNode>(FormsLookup).ToList();

            var formType = node.Resolve<MefValueNode>(FormTypeLookup).ToList();

            // Returns of any type but the extension (455) lose their CT5 forms. An extension keeps
            // only CT5 and the CTRtnHeader.
            if (!formType.Any(formTypeNode => formTypeNode.Value.Equals(NyExtensionFormTypeValue)))
            {
                // Not the extender form type: remove the CT5 forms
                var children = forms[0].Children.ToList();

                // Iterates backward over a snapshot so that removals do not shift the indices
                // still to be visited.
                for (var i = (children.Count - 1); i >= 0; i--)
                {
                    if (children[i].Slot.Segments.ElementAt(FormSlotIndex).Id.Equals(ExtFormId, StringComparison.OrdinalIgnoreCase))
                    {
                        forms[0].RemoveChild(children[i]);
                    }
                }
            }
            else
            {
                // Extender form type: keep only the CT5 forms and the return header
                var children = forms[0].Children.ToList();
                for (var i = (children.Count - 1); i >= 0; i--)
                {
                    var currentFormId = children[i].Slot.Segments.ElementAt(FormSlotIndex).Id;
                    // The return header is kept so that the form type can still be resolved later.
                    if (currentFormId.Equals(ExtFormId, StringComparison.OrdinalIgnoreCase) ||
                        currentFormId.Equals(RtnHeaderId, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    forms[0].RemoveChild(children[i]);
                }
            }
        }
        #endregion Methods
    }
}
