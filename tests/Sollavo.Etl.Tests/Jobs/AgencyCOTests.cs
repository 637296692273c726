/*
 * Tests that the MEF.CO and MEF.COS targets spread copies and rows into numbered output slots:
 * shareholder rows, tax-paid rows and WithholdingForms entries. Each test feeds map and value
 * lines to Pipeline, then reads either the tree through Pipeline.At or the XML. The Forms helper
 * builds one withholding map line from a form prefix and returns the text of each WithholdingForms
 * element, so several tests can compare the XML output directly.
 */
using System.Linq;
using System.Xml.Linq;
using Sollavo.Etl.Model;
using Sollavo.Etl.Taxes.Efiling.MeF.Model;
using Xunit;

namespace Sollavo.Etl.Tests.Jobs
{
    public class AgencyCOTests
    {
        /// <summary>
        /// Shared path prefix for every mapped output location in this class.
        /// </summary>
        private const string R = "ReturnState/ReturnDataState/";

        // The source form is a junction when the prefix ends in "*".
        private static string[] Forms(string prefix, params string[] lines)
        {
            var map = new[] { "map C/1/W" + (prefix.EndsWith("*") ? "*" : "") + "/Tax " + R + "WithholdingForms/" + prefix.TrimEnd('*') + "/StateTax" };
            // XElement.Value joins all descendant text, so each entry is the concatenated text of
            // one WithholdingForms. The tests compare these strings in order.
            return Pipeline.Xml("MEF.CO", map.Concat(lines).ToArray()).Elements("ReturnDataState").Elements("WithholdingForms").Select(w => w.Value).ToArray();
        }

        [Fact]
        public void ShareholderRowsOfALaterCopyTakeFiveSlotsPerCopy()
        {
            var root = Pipeline.Tree("MEF.COS",
                "map C/106/F/Name " + R + "FormCO106PartIII/ShareholderPartnerData/Name",
                "C/106/F[1]/Name[2;2] = B",
                "C/106/F[2]/Name[3;3] = C",
                "C/106/F[2]/Name[2;2] = D");
            // Row 2 of copy 1 keeps slot 2. Rows of copy 2 are shifted by five, so row 3 lands at
            // 8 and row 2 at 7, both under the second FormCO106PartIII.
            Assert.Equal("B", Pipeline.At(root, R + "FormCO106PartIII[1]/ShareholderPartnerData[2]/Name"));
            Assert.Equal("C", Pipeline.At(root, R + "FormCO106PartIII[2]/ShareholderPartnerData[8]/Name"));
            Assert.Equal("D", Pipeline.At(root, R + "FormCO106PartIII[2]/ShareholderPartnerData[7]/Name"));
        }

        [Fact]
        public void TaxesPaidFormsShareACopyPerGroupOrPerSourceCopy()
        {
            var root = Pipeline.Tree("MEF.CO",
                "map C/1/COCR-2/St " + R + "FormCO104CR/TaxPaidOtherStates/State",
                "map C/1/COCR-2/Tax " + R + "FormCO104CR/TaxPaidOtherStates/Tax",
                "map C/1/COCR-4/St " + R + "FormCO104CR/TaxPaidOtherStates/State",
                "C/1/COCR-4[1]/St = A",
                "C/1/COCR-2[1]/St = B",
                "C/1/COCR-4[2]/St = C",
                "C/1/COCR-2[2]/Tax = 5");
            // COCR-4[1] and COCR-2[1] share FormCO104CR[1] as rows 1 and 2. COCR-4[2] moves to
            // FormCO104CR[2] at row 3, and COCR-2[2]'s Tax sits at row 2 of that same second copy.
            Assert.Equal("A", Pipeline.At(root, R + "FormCO104CR[1]/TaxPaidOtherStates[1]/State"));
            Assert.Equal("B", Pipeline.At(root, R + "FormCO104CR[1]/TaxPaidOtherStates[2]/State"));
            Assert.Equal("C", Pipeline.At(root, R + "FormCO104CR[2]/TaxPaidOtherStates[3]/State"));
            Assert.Equal("5", Pipeline.At(root, R + "FormCO104CR[2]/TaxPaidOtherStates[2]/Tax"));
        }

        [Fact]
        public void EachIrsFormMovesToANewWithholdingFormsAfterTheHighestCopy()
        {
            var forms = Forms("IRS1099R",
                "map C/1/G/Amt " + R + "WithholdingForms/State1099G/Amount",
                "C/1/W[1]/Tax = 5",
                "C/1/W[2]/Tax = 6",
                "C/1/G[1]/Amt = 7");
            // The State1099G entry comes first, and each W copy follows as its own
            // WithholdingForms, in copy order 5 then 6.
            Assert.Equal(new[] { "7", "IRS1099R5", "IRS1099R6" }, forms);
        }

        [Fact]
        public void WithholdingFormsAreNumberedPerSourceFormFromTheFirstCopy()
        {
            var root = Pipeline.Tree("MEF.CO",
                "map C/1/G/Amt " + R + "WithholdingForms/State1099G/Amount",
                "map C/1/M/Amt " + R + "WithholdingForms/State1099Misc/Amount",
                "map C/1/W/Payer " + R + "WithholdingForms/IRS1099R/PayerName",
                "C/1/G[2]/Amt[1;3] = 7",
                "C/1/M[1]/Amt = 8",
                "C/1/W[4]/Payer = P");
            // G copy 2 lands in WithholdingForms[2], M copy 1 in WithholdingForms[3], and W copy 4
            // in WithholdingForms[5] while keeping IRS1099R[4].
            Assert.Equal("7", Pipeline.At(root, R + "WithholdingForms[2]/State1099G[1]/Amount"));
            Assert.Equal("8", Pipeline.At(root, R + "WithholdingForms[3]/State1099Misc[1]/Amount"));
            Assert.Equal("P", Pipeline.At(root, R + "WithholdingForms[5]/IRS1099R[4]/PayerName"));
        }

        [Fact]
        public void W2FormsOfAJunctionBindingStayOneIrsW2Each()
        {
            // Under a junction, the two W copies still give two separate IRSW2 entries, kept in
            // input order, 9 then 8.
            Assert.Equal(new[] { "IRSW29", "IRSW28" }, Forms("IRSW2*", "C/1/W[1]/Tax = 9", "C/1/W[2]/Tax = 8"));
        }

        [Fact]
        public void W2GFormsGroupThroughAJunctionWhileRowsOutsideAGroupGetACopyEach()
        {
            Assert.Equal(new[] { "IRSW2G9", "IRSW2G8" }, Forms("IRSW2G*", "C/1/W[1]/Tax = 9", "C/1/W[2]/Tax = 8"));
            // The same two outputs come from a junction over two copies or from rows [1;1] and
            // [2;2] of a single non-junction copy.
            Assert.Equal(new[] { "IRSW2G9", "IRSW2G8" }, Forms("IRSW2G", "C/1/W[1]/Tax[1;1] = 9", "C/1/W[1]/Tax[2;2] = 8"));
        }
    }
}
