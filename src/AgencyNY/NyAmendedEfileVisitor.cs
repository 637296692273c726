/*
 * Strips forms that an amended NY return must not carry, based on the claimed form type in the
 * return header. The constructor maps the resident code 361 and the non-resident code 363 to lists
 * of form ids to drop. Visit resolves the forms nodes and the claimed FORM_TYPE values, and for
 * each value looks up its list. It removes every listed form from the first forms node through
 * DoRemoveForm, which deletes at most one matching child per call.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Sollavo.Etl.Model;
using Sollavo.Etl.Taxes.Efiling.MeF.Model;
using Sollavo.Etl.Taxes.Efiling.MeF.Schema;

namespace Sollavo.Etl.AgencyNY
{
    [Export(typeof(IValueNodeVisitor<MefValueNode>))]
    [ExportMetadata("VisitorFactoryName", "MEF.NY.AMEND", IsMultiple = true)]
    [ExportMetadata("VisitorFactoryName", "MEF.NY.NRAMEND", IsMultiple = true)]
    [ExportMetadata("NodeLookupXPath", "ReturnState/ReturnDataState/processBO/composition/forms", IsMultiple = true)]
    public class NYAmendedEfileVisitor : IValueNodeVisitor<MefValueNode>
    {
        #region Fields
        /// <summary>
        /// NY Return Code for Resident
        /// </summary>
        private static string NYResClaimedCode = "361";

        /// <summary>
        /// NY Return Code for Non-Resident
        /// </summary>
        private static string NYNonResClaimedCode = "363";

        /// <summary>
        /// A claimed 361 removes IT201 and IT370 forms from the amended return.
        /// </summary>
        private List<String> NyResidentAmendedExcludedForms = new List<String>() { "IT201", "IT370" };
        /// <summary>
        /// A claimed 363 removes IT203 and IT370 forms.
        /// </summary>
        private List<String> NyNonResidentAmendedExcludedForms = new List<String>() { "IT203", "IT370" };

        /// <summary>
        /// Keys are claimed form-type codes, and a duplicate key would make the constructor's Add
        /// throw.
        /// </summary>
        private Dictionary<string, List<string>> _formExclusionSet = new Dictionary<string, List<string>>();

        private static readonly DataSlot FormsLookup = DataSlot.Parse("ReturnState/ReturnDataState/processBO/composition/forms");
        private static readonly DataSlot FormTypeLookup = DataSlot.Parse("ReturnState/ReturnDataState/processBO/composition/forms/rtnHeader/FORM_TYPE/claimed");
        #endregion Fields

        #region Constructors
        public NYAmendedEfileVisitor()
        {
            _formExclusionSet.Add(NYResClaimedCode, NyResidentAmendedExcludedForms);
            _formExclusionSet.Add(NYNonResClaimedCode, NyNonResidentAmendedExcludedForms);
        }
        #endregion Constructors

        #region Events
        private delegate void DoRemoveExcludedForms(MefValueNode root, string formName);
        #endregion Events

        #region Properties
        public string Name { get { return "NYAmendedEfileVisitor"; } }
        #endregion Properties
       
        #region Methods
        public void Visit(MefValueNode node)
        {
            // Returns early when the return has no forms node, so forms[0] below always exists.
            if (!node.Resolve<MefValueNode>(FormsLookup).Any()) return;

            // Only the first resolved forms node is ever edited.
            var forms = node.Resolve<MefValueNode>(FormsLookup).ToList();
            var formTypeValue = node.Resolve<MefValueNode>(FormTypeLookup).ToList();

            DoRemoveExcludedForms doRemoveExcludedForms = DoRemoveForm;

            // Each claimed form type value in the header adds its own exclusions; any other code
            // adds none.
            foreach (var formTypeNode in formTypeValue)
            {
                // For a dictionary, FirstOrDefault with no match returns a default pair whose
                // Value is null, which the next line turns into an empty list.
                var formExclusions = _formExclusionSet.FirstOrDefault(fes => fes.Key.Equals(formTypeNode.Value));
                foreach (var formToRemove in formExclusions.Value ?? new List<String>())
                {
                    // Each call removes one child at most, so a form present twice loses only its
                    // last copy here.
                    doRemoveExcludedForms(forms[0], formToRemove);
                }
            }
        }

        private static void DoRemoveForm(MefValueNode root, string formName)
        {
            List<ValueNode> children = root.Children.ToList();

            // Scanning from the end means the last matching child is the one removed.
            for (int i = (children.Count - 1); i >= 0; i--)
            {
                // Matching uses the slot's last segment id, ignoring case under the current
                // culture.
                if (children[i].Slot.LastSegment.Id.Equals(formName, StringComparison.CurrentCultureIgnoreCase))
                {
                    // After one successful removal the loop stops. If RemoveChild returns false,
                    // an exception naming the form is thrown.
                    if (root.RemoveChild(children[i])) break;
                    throw new Exception("Error removing child form: " + formName);
                }
            }
        }
        #endregion Methods
    }
}
