/*
 * Checks MEF.NJ family rules. These cover the order of beginning and ending balances, merging
 * NJ2450 copies, numbering NOL and partner rows, and which estimate voucher and quarter each
 * estimate filing keeps. Each test passes map and value lines to Pipeline.Tree or Pipeline.Xml and
 * asserts on paths or elements.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Sollavo.Etl.Model;
using Sollavo.Etl.Taxes.Efiling.MeF.Model;
using Xunit;

namespace Sollavo.Etl.Tests.Jobs
{
    public class AgencyNJTests
    {
        /// <summary>
        /// Path prefix shared by every target path in these tests.
        /// </summary>
        private const string R = "ReturnState/ReturnDataState/";

        [Fact]
        public void BeginningBalancesSortJustAheadOfTheirEndingBalancesWhenTheyPairUp()
        {
            // The End map is listed before the Beg map, and End values come before Beg values, so
            // any balance order in the output comes from the target rules.
            var lines = new[]
            {
                "map N/J/K1/End " + R + "SchCBTK1/EndingBalance",
                "map N/J/K1/Beg " + R + "SchCBTK1/Beginningbalance",
                "N/J/K1[1]/End = 10", "N/J/K1[2]/End = 20", "N/J/K1[1]/Beg = 1", "N/J/K1[2]/Beg = 2"
            };
            // Takes the first child of each SchCBTK1. With both copies paired, the asserts read 1
            // and 2, so Beginningbalance is written ahead of EndingBalance.
            var first = Pipeline.Xml("MEF.NJ", lines).Descendants("SchCBTK1").Select(k => k.Elements().First().Value);
            Assert.Equal(new[] { "1", "2" }, first);
            // Take(5) drops the copy 2 Beg line, and a different target is used. The first
            // SchCBTK1 then starts with its End value 10.
            var unpaired = Pipeline.Xml("MEF.NJ.NONRES", lines.Take(5).ToArray()).Descendants("SchCBTK1").First();
            Assert.Equal("10", unpaired.Elements().First().Value);
        }

        [Fact]
        public void Nj2450FieldsOfAllCopiesJoinCopyOne()
        {
            // Name from copy 2 and Wages from copy 1 both end up on FormNJ2450[1].
            var root = Pipeline.Tree("MEF.NJ",
                "map N/J/F2450/Name " + R + "FormNJ2450/Name",
                "map N/J/F2450/Wages " + R + "FormNJ2450/Wages",
                "N/J/F2450[2]/Name = Pat",
                "N/J/F2450[1]/Wages = 100");
            Assert.Equal("Pat", Pipeline.At(root, R + "FormNJ2450[1]/Name"));
            Assert.Equal("100", Pipeline.At(root, R + "FormNJ2450[1]/Wages"));
        }

        [Fact]
        public void NolDeductionRowsTakeEightCopiesPerInstance()
        {
            var root = Pipeline.Tree("MEF.NSC",
                "map N/S/F500/Yr " + R + "Form500/NOLDeductionComp/Year",
                "N/S/F500[1]/Yr[1;1] = 2019",
                "N/S/F500[2]/Yr[1;3] = 2020");
            Assert.Equal("2019", Pipeline.At(root, R + "Form500[1]/NOLDeductionComp[1]/Year"));
            // Fits copy = 8 × (source copy − 1) + original row. Copy 1 row 1 gives 1, and copy 2
            // row 3 gives 8 × 1 + 3 = 11.
            Assert.Equal("2020", Pipeline.At(root, R + "Form500[2]/NOLDeductionComp[11]/Year"));
        }

        [Fact]
        public void PartnersOfLaterCopiesTakeTheirElementGroup()
        {
            // Per the asserts, source [1] with [2;2] lands on SchPD[1]/PartnersDirect[1], and
            // source [2] with [2;4] lands on SchPD[2]/PartnersDirect[4].
            var root = Pipeline.Tree("MEF.NJP",
                "map N/P/SchPD/Name " + R + "SchPD/PartnersDirect/Name",
                "N/P/SchPD[1]/Name[2;2] = A",
                "N/P/SchPD[2]/Name[2;4] = D");
            Assert.Equal("A", Pipeline.At(root, R + "SchPD[1]/PartnersDirect[1]/Name"));
            Assert.Equal("D", Pipeline.At(root, R + "SchPD[2]/PartnersDirect[4]/Name"));
        }

        [Fact]
        public void EachEstimateFilingKeepsItsOwnVoucherAndSetsItsQuarter()
        {
            // For n from 1 to 4, the target alternates between MEF.NJC.Est and MEF.NJS.Est with n
            // appended. Every run gets the same input: four vouchers NJES-2 to NJES-5, each at
            // copy v with amount v, plus an empty Quarter.
            for (var n = 1; n <= 4; n++)
            {
                var lines = new List<string> { "map N/C/Q/Q " + R + "FormCBT150/Quarter", "N/C/Q/Q =" };
                for (var v = 2; v <= 5; v++)
                {
                    lines.Add("map N/C/NJES-" + v + "/Amt ReturnState/FinancialTransaction/EstimatedPayments/Amount");
                    lines.Add("N/C/NJES-" + v + "[" + v + "]/Amt = " + v);
                }
                var xml = Pipeline.Xml((n % 2 == 0 ? "MEF.NJS.Est" : "MEF.NJC.Est") + n, lines.ToArray());
                // FinancialTransaction's text equals n + 1, so filing n keeps only voucher
                // NJES-(n+1). For n = 3 that is amount 4.
                Assert.Equal((n + 1).ToString(), xml.Element("FinancialTransaction").Value);
                // The empty Quarter input comes out as n.
                Assert.Equal(n.ToString(), xml.Descendants("Quarter").Single().Value);
            }
        }
    }
}
