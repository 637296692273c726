/*
 * Tests the MEF.CT family of targets: estimate vouchers, supplemental withholding rows and
 * state-sourced member lists. Estimates maps four vouchers, CTES-2 to CTES-5, to one payment path
 * and gives only CTES-2 and CTES-3 a submission id. Withholdings puts two rows in copy 1 and one
 * row in copy 2. NonResident is the same input aimed at FormCT1040NRPY. The tests run these arrays
 * through several targets and check which values survive, where rows are numbered, and the order
 * of child elements.
 */
using System.Linq;
using System.Xml.Linq;
using Sollavo.Etl.Model;
using Xunit;

namespace Sollavo.Etl.Tests.Jobs
{
    public class AgencyCTTests
    {
        /// <summary>
        /// Output path that all four voucher amounts map to, so only the target's filtering tells
        /// them apart.
        /// </summary>
        private const string Pay = "ReturnState/FinancialTransaction/EstimatedPayments/Amount";
        private const string SubId = "ReturnState/AuthenticationHeader/FilingHistory/StateSubmissionIdCurrent";
        /// <summary>
        /// Ends with a slash so that field names can be appended; tests also splice an index into
        /// "Withholding/".
        /// </summary>
        private const string Sup = "ReturnState/ReturnDataState/FormCT1040/TaxWithheld/SupplementalWithholdings/SupplementalWithholding/";

        /// <summary>
        /// Only CTES-2 and CTES-3 have an Id, which lets the submission-id test see both a kept
        /// value and an absent one.
        /// </summary>
        private static readonly string[] Estimates =
        {
            "map CT/C/CTES-2/Amt " + Pay, "map CT/C/CTES-3/Amt " + Pay, "map CT/C/CTES-4/Amt " + Pay, "map CT/C/CTES-5/Amt " + Pay,
            "map CT/C/CTES-2/Id " + SubId, "map CT/C/CTES-3/Id " + SubId,
            "CT/C/CTES-2[1]/Amt = 2", "CT/C/CTES-3[2]/Amt = 3", "CT/C/CTES-4[3]/Amt = 4", "CT/C/CTES-5[4]/Amt = 5",
            "CT/C/CTES-2/Id = S2", "CT/C/CTES-3/Id = S3"
        };

        /// <summary>
        /// The K1 map is listed after the wages map, so the K1-first test below checks a reordering
        /// and not the input order.
        /// </summary>
        private static readonly string[] Withholdings =
        {
            "map CT/F/W/Wg " + Sup + "WagesSalariesTips", "map CT/F/W/K1 " + Sup + "FromCTSchK1",
            "CT/F/W[1]/Wg[1;1] = 10", "CT/F/W[1]/K1[1;1] = 1", "CT/F/W[1]/Wg[2;2] = 20", "CT/F/W[2]/Wg[3;3] = 60"
        };

        /// <summary>
        /// Only the map lines contain "FormCT1040/", so only their output paths change. The value
        /// lines are copied unchanged.
        /// </summary>
        private static readonly string[] NonResident = Withholdings.Select(l => l.Replace("FormCT1040/", "FormCT1040NRPY/")).ToArray();

        [Fact]
        public void CTEstimateEfileVisitorsKeepOnlyTheirOwnVoucher()
        {
            // Target Est n keeps only voucher CTES-(n+1): Est1 keeps 2 and Est4 keeps 5. Single()
            // also fails if another voucher leaks through.
            for (var n = 1; n <= 4; n++)
            {
                var payment = Pipeline.Xml("MEF.CTC.Est" + n, Estimates).Descendants("EstimatedPayments").Single();
                Assert.Equal((n + 1).ToString(), payment.Value);
            }
        }

        [Fact]
        public void CTCEstEfileSubIdKeepsTheSubmissionIdOfTheTargetsVoucherOnly()
        {
            // Est2 targets CTES-3, so it keeps S3. Est3 targets CTES-4, which has no Id line, so
            // no submission id is written.
            Assert.Equal("S3", Pipeline.Xml("MEF.CTC.Est2", Estimates).Descendants("StateSubmissionIdCurrent").Single().Value);
            Assert.Empty(Pipeline.Xml("MEF.CTC.Est3", Estimates).Descendants("StateSubmissionIdCurrent"));
        }

        [Fact]
        public void CTSupWithholdingResNumbersRowsInBlocksOfSevenPerCopy()
        {
            var tree = Pipeline.Tree("MEF.CT", Withholdings);

            // Resolve returns the three wages rows in order: 10 and 20 from copy 1 and 60 from
            // copy 2.
            Assert.Equal(new object[] { "10", "20", "60" }, tree.Resolve(DataSlot.Parse(Sup + "WagesSalariesTips")).Select(n => n.Value));
            Assert.Equal("20", Pipeline.At(tree, Sup.Replace("Withholding/", "Withholding[2]/") + "WagesSalariesTips"));
            // Rows of copy 2 are shifted by seven, so row 3 of copy 2 lands at
            // SupplementalWithholding[10] (7 + 3). Row 2 of copy 1 stays at 2.
            Assert.Equal("60", Pipeline.At(tree, Sup.Replace("Withholding/", "Withholding[10]/") + "WagesSalariesTips"));
        }

        [Fact]
        public void CTSupWithholdingNumbersTheNonresidentRowsToo()
        {
            var tree = Pipeline.Tree("MEF.CT.PART", NonResident);

            // The nonresident path gets the same blocks of seven, so the value 60 again sits at
            // row 10.
            Assert.Equal("60", Pipeline.At(tree, Sup.Replace("1040/", "1040NRPY/").Replace("Withholding/", "Withholding[10]/") + "WagesSalariesTips"));
        }

        [Fact]
        public void CTFromCTSchK1ResWritesTheK1EntryBeforeTheWages()
        {
            var row = Pipeline.Xml("MEF.CT", Withholdings).Descendants("SupplementalWithholding").First();

            // In the first row, FromCTSchK1 is expected before WagesSalariesTips, although the
            // maps list wages first.
            Assert.Equal(new[] { "FromCTSchK1", "WagesSalariesTips" }, row.Elements().Select(e => e.Name.LocalName));
        }

        [Fact]
        public void CTFromCTSchK1WritesTheK1EntryBeforeTheWagesForNonresidentAndPartYear()
        {
            // Both the nonresident and the part-year targets must keep that K1-before-wages order.
            foreach (var target in new[] { "MEF.CT.NONRES", "MEF.CT.PART" })
            {
                var row = Pipeline.Xml(target, NonResident).Descendants("SupplementalWithholding").First();
                Assert.Equal(new[] { "FromCTSchK1", "WagesSalariesTips" }, row.Elements().Select(e => e.Name.LocalName));
            }
        }

        [Fact]
        public void CtStateSourcedFederalItemsPutsEachGroupOnItsOwnMemberAcrossCopies()
        {
            const string m = "ReturnState/ReturnDataState/FormCT10651120SI/StateSourcedFederalItems/Member";
            var xml = Pipeline.Xml("MEF.CTP", "map CT/S/SI/N " + m + "/Name", "map CT/S/SI/A " + m + "/Amt",
                "CT/S/SI/N[1;1] = A", "CT/S/SI/A[1;1] = 1", "CT/S/SI/N[2;2] = B", "CT/S/SI/A[2;2] = 2");
            // Without junctions, rows [1;1] and [2;2] each form their own Member, giving A1 and
            // B2.
            Assert.Equal(new[] { "A1", "B2" }, xml.Descendants("Member").Select(e => e.Value));

            // Through junctions both copies share one member list, numbered on across copies.
            xml = Pipeline.Xml("MEF.CTP", "map CT/S/SI*/N " + m + "*/Name", "map CT/S/SI*/A " + m + "*/Amt",
                "CT/S/SI[1]/N[1;1] = A", "CT/S/SI[1]/A[1;1] = 1", "CT/S/SI[2]/N[1;1] = B", "CT/S/SI[2]/A[1;1] = 2");
            Assert.Equal(new[] { "A1", "B2" }, xml.Descendants("Member").Select(e => e.Value));
        }
    }
}
