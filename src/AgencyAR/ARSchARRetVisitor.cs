/*
 * Exports the class through MEF as the "MEF.AR" visitor for nodes at the SchARRET path. On each
 * visit it resolves the TaxableAmt2 and RetirementAmt2 entries for the primary filer and the
 * spouse. For each filer whose two amounts both read "0", it removes that filer's RetirementAmt2
 * entry. TaxableAmt2 is left in place.
 */
using System.ComponentModel.Composition;
using System.Linq;
using Sollavo.Etl.Model;
using Sollavo.Etl.Taxes.Efiling.MeF.Model;

namespace Sollavo.Etl.AgencyAR
{
    [Export(typeof(IValueNodeVisitor<MefValueNode>))]
    [ExportMetadata("VisitorFactoryName", "MEF.AR", IsMultiple = true)]
    [ExportMetadata("NodeLookupXPath", "ReturnState/ReturnDataState/SchARRET", IsMultiple = true)]
    public class ARSchARRetVisitor : IValueNodeVisitor<MefValueNode>
    {
        private const string spouseTaxAmt2Path = "ReturnState/ReturnDataState/SchARRET/Spouse/TaxableAmt2";
        private const string spouseRetAmt2Path = "ReturnState/ReturnDataState/SchARRET/Spouse/RetirementAmt2";
        private const string primaryTaxAmt2Path = "ReturnState/ReturnDataState/SchARRET/Primary/TaxableAmt2";
        private const string primaryRetAmt2Path = "ReturnState/ReturnDataState/SchARRET/Primary/RetirementAmt2";

        public string Name
        {
            get
            {
                return "ARSchARRetVisitor";
            }
        }

        public void Visit(MefValueNode node)
        {
            var spouseTaxableAmt2 = ValueNodeResolver.Resolve(node, DataSlot.Parse(spouseTaxAmt2Path));
            var spouseRetirementAmt2 = ValueNodeResolver.Resolve(node, DataSlot.Parse(spouseRetAmt2Path));
            var primaryTaxableAmt2 = ValueNodeResolver.Resolve(node, DataSlot.Parse(primaryTaxAmt2Path));
            var primaryRetirementAmt2 = ValueNodeResolver.Resolve(node, DataSlot.Parse(primaryRetAmt2Path));
            // The parent Primary and Spouse nodes are resolved only so that RetirementAmt2 can be
            // detached from them with RemoveChild.
            var primary = ValueNodeResolver.Resolve(node, DataSlot.Parse("ReturnState/ReturnDataState/SchARRET/Primary/"));
            var spouse = ValueNodeResolver.Resolve(node, DataSlot.Parse("ReturnState/ReturnDataState/SchARRET/Spouse/"));

            // Only the first match of each path is checked. The match is on the exact string "0",
            // so a value such as "0.00" keeps the element. If either entry is missing or null,
            // nothing is removed.
            if (spouseTaxableAmt2.Any() && spouseRetirementAmt2.Any() && spouseTaxableAmt2.ElementAt(0).Value != null && spouseTaxableAmt2.ElementAt(0).Value.ToString() == "0" && spouseRetirementAmt2.ElementAt(0).Value != null && spouseRetirementAmt2.ElementAt(0).Value.ToString() == "0")
            {
                spouse.ElementAt(0).RemoveChild(spouseRetirementAmt2.ElementAt(0));
            }
            // The primary filer gets the same test, independent of whether the spouse entry was
            // removed.
            if (primaryTaxableAmt2.Any() && primaryRetirementAmt2.Any() && primaryTaxableAmt2.ElementAt(0).Value != null && primaryTaxableAmt2.ElementAt(0).Value.ToString() == "0" && primaryRetirementAmt2.ElementAt(0).Value != null && primaryRetirementAmt2.ElementAt(0).Value.ToString() == "0")
            {
                primary.ElementAt(0).RemoveChild(primaryRetirementAmt2.ElementAt(0));
            }
        }
    }
}
