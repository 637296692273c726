/*
 * Checks how the MEF.MN and MEF.MNPR targets place source rows in the return. Each test passes
 * "map source target" lines and "slot = value" lines to Pipeline.Tree or Pipeline.Xml, then reads
 * results back by path or element name. The asserts pin which SchM1ED and SchM1W copies rows land
 * on, how junctioned maps let copies run on, and how empty rent reduction pairs drop out.
 */
using System.Linq;
using Sollavo.Etl.Model;
using Sollavo.Etl.Taxes.Efiling.MeF.Model;
using Xunit;

namespace Sollavo.Etl.Tests.Jobs
{
    public class AgencyMNTests
    {
        /// <summary>
        /// Adds the ReturnState/ReturnDataState prefix so asserts can start at the schedule, then
        /// lets Pipeline.At read the value at that full path in the built tree.
        /// </summary>
        private static object V(MefValueNode tree, string path)
        {
            return Pipeline.At(tree, "ReturnState/ReturnDataState/" + path);
        }

        [Fact]
        public void M1EducationExpensesTakeACopyPerFormCopyAndRow()
        {
            // The value lines are out of order. The asserts show rows 1 and 2 of form copy 1 on
            // EducationExpenses 1 and 2 of SchM1ED[1], while row 1 of form copy 3 keeps its own
            // SchM1ED[3] and lands on EducationExpenses[3].
            var tree = Pipeline.Tree("MEF.MN",
                "map M/1/E/A ReturnState/ReturnDataState/SchM1ED/EducationExpenses/Amount",
                "M/1/E[1]/A[2;2] = 12", "M/1/E[1]/A[1;1] = 11", "M/1/E[3]/A[1;1] = 31");
            Assert.Equal("11", V(tree, "SchM1ED[1]/EducationExpenses[1]/Amount"));
            Assert.Equal("12", V(tree, "SchM1ED[1]/EducationExpenses[2]/Amount"));
            Assert.Equal("31", V(tree, "SchM1ED[3]/EducationExpenses[3]/Amount"));
            // Through junctions all rows share SchM1ED[1]: row 1 of form copy 2 follows row 2 of copy 1.
            tree = Pipeline.Tree("MEF.MN",
                "map M/1/E*/A ReturnState/ReturnDataState/SchM1ED/EducationExpenses*/Amount",
                "map M/1/E*/N ReturnState/ReturnDataState/SchM1ED/EducationExpenses*/Name",
                "M/1/E[1]/A[1;1] = 11", "M/1/E[1]/A[2;2] = 12", "M/1/E[2]/A[1;1] = 21", "M/1/E[2]/N[1;1] = Ann");
            Assert.Equal("12", V(tree, "SchM1ED[1]/EducationExpenses[2]/Amount"));
            Assert.Equal("21", V(tree, "SchM1ED[1]/EducationExpenses[3]/Amount"));
            Assert.Equal("Ann", V(tree, "SchM1ED[1]/EducationExpenses[3]/Name"));
        }

        [Fact]
        public void PaidRentDropsEmptyRentReductionPairs()
        {
            // Row 1 pairs an empty indicator with amount 5, and that pair is gone from the output
            // while its Rent of 100 stays. Row 2's X and 7 pair is kept, so each element appears
            // exactly once.
            var xml = Pipeline.Xml("MEF.MNPR",
                "map M/P/C/I ReturnState/ReturnDataState/SchCRP/PaidRent/RentReductionInd",
                "map M/P/C/A ReturnState/ReturnDataState/SchCRP/PaidRent/RentReductionAmt",
                "map M/P/C/R ReturnState/ReturnDataState/SchCRP/PaidRent/Rent",
                "M/P/C[1]/I =", "M/P/C[1]/A = 5", "M/P/C[1]/R = 100", "M/P/C[2]/I = X", "M/P/C[2]/A = 7");
            Assert.Equal("X", xml.Descendants("RentReductionInd").Single().Value);
            Assert.Equal("7", xml.Descendants("RentReductionAmt").Single().Value);
            Assert.Equal("100", xml.Descendants("Rent").Single().Value);
        }

        [Fact]
        public void M1WNumbersWithholdingRowsByFormCopyOnOneSchedule()
        {
            // The leading space separates the source slot from the target path when each map line
            // is built by concatenation.
            const string d = " ReturnState/ReturnDataState/SchM1W/";
            var tree = Pipeline.Tree("MEF.MN",
                "map M/1/MN-W1/W" + d + "W2StateTax/Amt", "map M/1/MN-W2/W" + d + "W2StateTax/Amt",
                "map M/1/MN-W1/G" + d + "W2GAnd1099StateTax/Amt", "map M/1/MN-W2/B" + d + "BusnStateTax/Amt",
                "map M/1/MN-W1/T" + d + "Total",
                "M/1/MN-W1[1]/W[1;1] = 10", "M/1/MN-W1[1]/W[2;2] = 20", "M/1/MN-W2[1]/W[1;1] = 30",
                "M/1/MN-W1[1]/G[1;1] = 40", "M/1/MN-W2[1]/B[1;1] = 50", "M/1/MN-W1[2]/T = 99");
            // On the one SchM1W[1], MN-W1 copy 1 row 2 sits at W2StateTax[2], MN-W2 row 1 sits at
            // W2StateTax[6], and BusnStateTax row 1 sits at [5]. The Total from MN-W1 copy 2 still
            // lands on SchM1W[1].
            Assert.Equal("20", V(tree, "SchM1W[1]/W2StateTax[2]/Amt"));
            Assert.Equal("30", V(tree, "SchM1W[1]/W2StateTax[6]/Amt"));
            Assert.Equal("40", V(tree, "SchM1W[1]/W2GAnd1099StateTax[1]/Amt"));
            Assert.Equal("50", V(tree, "SchM1W[1]/BusnStateTax[5]/Amt"));
            Assert.Equal("99", V(tree, "SchM1W[1]/Total"));
        }
    }
}
