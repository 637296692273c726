/*
 * Tests Iowa rules that drop empty or default entries and place credits and installments on the
 * right copy. Most tests build XML for MEF.IA and use Names, which lists each matching element's
 * child names. An empty string in its result means an element with no children is kept. The tests
 * use both the Primary and the Spouse branches of FormIA1040 to check that each branch is handled
 * on its own.
 */
using System.Linq;
using Sollavo.Etl.Model;
using Xunit;

namespace Sollavo.Etl.Tests.Jobs
{
    public class AgencyIATests
    {
        private const string F = "ReturnState/ReturnDataState/FormIA1040/";
        /// <summary>
        /// Shared Claimed path under the primary filer's FormIA148PartI; tests swap in "Spouse" or
        /// an indexed "Claimed[2]/".
        /// </summary>
        private const string Claimed = F + "Primary/TaxAndNonrefundableCredits/FormIA148PartI/Claimed/";

        /// <summary>
        /// For every element named name, in document order, joins its children's local names with
        /// single spaces, for example "Overpaid Refund TaxAmountDue".
        /// </summary>
        private static string[] Names(System.Xml.Linq.XElement xml, string name)
        {
            return xml.Descendants(name).Select(e => string.Join(" ", e.Elements().Select(c => c.Name.LocalName))).ToArray();
        }

        [Fact]
        public void IAClaimedDropsEmptyCreditsOfBothPartsForBothFilers()
        {
            var xml = Pipeline.Xml("MEF.IA",
                "map I/R/P1/A133 " + Claimed + "FormIA133", "map I/R/P1/A134 " + Claimed + "FormIA134",
                "map I/R/S1/A140 " + Claimed.Replace("Primary", "Spouse") + "FormIA140",
                "map I/R/S2/A177 " + F + "Spouse/RefundableCredits/FormIA148PartII/Claimed/FormIA177",
                "map I/R/S2/A8864 " + F + "Spouse/RefundableCredits/FormIA148PartII/Claimed/FormIA8864",
                "I/R/P1/A133 =", "I/R/P1/A134 = 5", "I/R/S1/A140 =", "I/R/S2/A177 = 7", "I/R/S2/A8864 =");

            // The empty 133 is dropped, the primary Claimed keeps 134, the spouse's part I Claimed
            // becomes empty, and part II keeps only 177.
            Assert.Equal(new[] { "FormIA134", "", "FormIA177" }, Names(xml, "Claimed"));

            // An empty FormIA8801 goes to the second Claimed, after one that holds another credit.
            xml = Pipeline.Xml("MEF.IA", "map I/R/P1/A134 " + Claimed + "FormIA134", "map I/R/P1/A8801 " + Claimed + "FormIA8801",
                "I/R/P1/A134 = 5", "I/R/P1/A8801 =");
            // Two Claimed elements remain even though the second one is left with no children.
            Assert.Equal(new[] { "FormIA134", "" }, Names(xml, "Claimed"));
        }

        [Fact]
        public void IAForm2210WritesEachInstallmentOnItsOwnCopyInElementGroupOrder()
        {
            const string i = F + "Primary/FormIA2210/Installment";
            var tree = Pipeline.Tree("MEF.IA", "map I/R/I2210/Amt* " + i + "*/Amount", "map I/R/I2210/Due* " + i + "*/DueDate",
                "I/R/I2210/Amt[2;2] = 20", "I/R/I2210/Amt[1;1] = 10", "I/R/I2210/Due[1;1] = d1");

            // Junction rows [2;2] and [1;1] make two installments numbered 1 and 2, whatever order
            // the input gives.
            Assert.Equal(new[] { 1, 2 }, tree.Resolve(DataSlot.Parse(F + "Primary/FormIA2210")).Single().Children.Select(c => c.Segment.Copy));
            // Within installment 1, Amount comes before DueDate.
            Assert.Equal(new object[] { "10", "d1" }, tree.Resolve(DataSlot.Parse(i + "[1]")).Single().Children.Select(c => c.Value));
            Assert.Equal("20", Pipeline.At(tree, i + "[2]/Amount"));
        }

        [Fact]
        public void IAForm4136DropsEmptyOrDefaultOtherAndSpecifyEntries()
        {
            const string u = "RefundableCredits/FormIA4136/FuelUsedFor/";
            var xml = Pipeline.Xml("MEF.IA", "map I/R/P/O " + F + "Primary/" + u + "Other", "map I/R/P/S " + F + "Primary/" + u + "Specify",
                "map I/R/S/O " + F + "Spouse/" + u + "Other", "I/R/P/O = 0", "I/R/P/S = farm", "I/R/S/O =");

            // Primary Other equal to 0 and spouse Other left empty are both dropped. Primary
            // Specify "farm" stays, and the spouse's FuelUsedFor stays with no children.
            Assert.Equal(new[] { "Specify", "" }, Names(xml, "FuelUsedFor"));
        }

        [Fact]
        public void IAForm8801PutsFormIA8801OnTheSecondClaimed()
        {
            var tree = Pipeline.Tree("MEF.IA", "map I/R/P1/A8801 " + Claimed + "FormIA8801", "map I/R/P1/A134 " + Claimed + "FormIA134",
                "I/R/P1/A8801 = 8", "I/R/P1/A134 = 5");

            // FormIA8801 goes to the second Claimed and FormIA134 stays in the first, although
            // 8801 is mapped first.
            Assert.Equal("8", Pipeline.At(tree, Claimed.Replace("Claimed/", "Claimed[2]/") + "FormIA8801"));
            Assert.Equal("5", Pipeline.At(tree, Claimed.Replace("Claimed/", "Claimed[1]/") + "FormIA134"));
        }

        [Fact]
        public void IAFormIA1040HowAcquiredDropsEmptyOtherAndExplanation()
        {
            const string h = "/NetIncome/FormIA100/HowAcquired/";
            var xml = Pipeline.Xml("MEF.IA", "map I/R/P/O " + F + "Primary" + h + "Other", "map I/R/P/E " + F + "Primary" + h + "Explanation",
                "map I/R/S/O " + F + "Spouse" + h + "Other", "map I/R/S/E " + F + "Spouse" + h + "Explanation",
                "I/R/P/O =", "I/R/P/E = gift", "I/R/S/O = X", "I/R/S/E =");

            // Primary keeps only Explanation "gift" and spouse keeps only Other "X"; the empty
            // entries of each are gone.
            Assert.Equal(new[] { "Explanation", "Other" }, Names(xml, "HowAcquired"));
        }

        [Fact]
        public void IAFormIA1040HowAcquiredDropsEachEmptyEntryFromItsOwnHowAcquiredWhenOthersLackOne()
        {
            const string h = "/NetIncome/FormIA100/HowAcquired*/";
            // The primary mapping is a junction with two copies. Copy 1 has no Other line at all,
            // and copy 2 has an empty Other.
            var xml = Pipeline.Xml("MEF.IA", "map I/R/P*/O " + F + "Primary" + h + "Other", "map I/R/P*/E " + F + "Primary" + h + "Explanation",
                "map I/R/S/O " + F + "Spouse" + h.Replace("*", "") + "Other", "I/R/P[1]/E = gift", "I/R/P[2]/O =", "I/R/P[2]/E = sold", "I/R/S/O = X");

            // Each primary copy keeps only its Explanation, and the spouse keeps Other.
            Assert.Equal(new[] { "Explanation", "Explanation", "Other" }, Names(xml, "HowAcquired"));
        }

        [Fact]
        public void IAFormIA4562ABDropsEmptyOrDefaultSchedulesWithoutChildrenOfEveryCopy()
        {
            const string g = "/GrossIncome/";
            var xml = Pipeline.Xml("MEF.IA", "map I/R/F/A " + F + "Primary" + g + "FormIA4562A", "map I/R/F/B " + F + "Primary" + g + "FormIA4562B",
                "map I/R/F/SA " + F + "Spouse" + g + "FormIA4562A/Line", "map I/R/F/SB " + F + "Spouse" + g + "FormIA4562B",
                "I/R/F[1]/A =", "I/R/F[1]/B = 7", "I/R/F[2]/A = False", "I/R/F[2]/B = 0", "I/R/F[1]/SA = 3", "I/R/F[1]/SB = 0.00");

            // Three GrossIncome elements are expected, in document order, with these child lists.
            // Empty entries of each copy are judged separately.
            Assert.Equal(new[] { "FormIA4562B", "FormIA4562A FormIA4562B", "" }, Names(xml, "GrossIncome"));
        }

        [Fact]
        public void IAOverPaidDropsOverpaidAndRefundOnlyWhenNothingIsOwedOrRefunded()
        {
            var lines = new[] { "map I/R/F/O " + F + "Overpaid", "map I/R/F/R " + F + "Refund", "map I/R/F/T " + F + "TaxAmountDue",
                "I/R/F/O = 0", "I/R/F/R = 0", "I/R/F/T = 3" };

            // Take(5) keeps the TaxAmountDue map but drops its value, so Overpaid 0 and Refund 0
            // are dropped and FormIA1040 is left empty.
            Assert.Equal(new[] { "" }, Names(Pipeline.Xml("MEF.IA", lines.Take(5).ToArray()), "FormIA1040"));
            // Once TaxAmountDue is 3, the zero Overpaid and Refund are kept.
            Assert.Equal(new[] { "Overpaid Refund TaxAmountDue" }, Names(Pipeline.Xml("MEF.IA", lines), "FormIA1040"));
        }
    }
}
