/*
 * Checks MEF targets for Form 990 returns. Empty indicators and names are removed, and schedule
 * copies are renumbered or merged into target copies. Schedule B groups held back for later copies
 * stay with the return that produced them. Most tests map lines through the example host; the last
 * drives the mapper directly so that two returns share one session.
 */
using System.Linq;
using System.Xml.Linq;
using Sollavo.Etl.Example;
using Sollavo.Etl.Model;
using Sollavo.Etl.Processing;
using Sollavo.Etl.Taxes.Efiling.MeF.Model;
using Sollavo.Etl.Taxes.Efiling.MeF.Model.Processing;
using Xunit;

namespace Sollavo.Etl.Tests.Jobs
{
    public class Irs990Tests
    {
        private const string R = "Return/ReturnData/";

        [Fact]
        public void EmptyOrganizationIndicatorsOf990EZAreRemoved()
        {
            var xml = Pipeline.Xml("MEF.US.990EZ",
                "map U/E/F/C3 " + R + "IRS990EZ/Organization501c3Ind",
                "map U/E/F/C " + R + "IRS990EZ/Organization501cInd",
                "map U/E/F/A " + R + "IRS990EZ/Organization4947a1NotPFInd",
                "map U/E/F/S " + R + "IRS990EZ/Organization527Ind",
                "U/E/F/C3 = X", "U/E/F/C =", "U/E/F/A =", "U/E/F/S =");
            // Of four indicators only C3 has a value, so the three empty ones are removed and just
            // Organization501c3Ind is left.
            Assert.Equal(new[] { "Organization501c3Ind" }, xml.Descendants("IRS990EZ").Elements().Select(e => e.Name.LocalName));
        }

        [Fact]
        public void ScheduleOPageTwoDetailsAreNumberedFromSevenBySuffix()
        {
            const string d = "IRS990ScheduleO/SupplementalInformationDetail";
            var root = Pipeline.Tree("MEF.US.990EZ",
                "map U/E/SCHO/REF " + R + d + "/FormAndLineReferenceDesc",
                "map U/E/SCHO-2/X-TEXT1 " + R + d + "/ExplanationTxt",
                "map U/E/SCHO-2/X-TEXT3 " + R + d + "/ExplanationTxt",
                "map U/E/SCHO-2/NOTE " + R + d + "/ExplanationTxt",
                "U/E/SCHO/REF = Part I",
                "U/E/SCHO-2/X-TEXT3 = Three",
                "U/E/SCHO-2/X-TEXT1 = One",
                "U/E/SCHO-2/NOTE = dropped");
            // Page-two lines are ordered by the number after TEXT and numbered on from 7 with no
            // gap. TEXT1 takes 7 and TEXT3 takes 8, even though TEXT3's input comes first.
            Assert.Equal("Part I", Pipeline.At(root, R + d + "[1]/FormAndLineReferenceDesc"));
            Assert.Equal("One", Pipeline.At(root, R + d + "[7]/ExplanationTxt"));
            Assert.Equal("Three", Pipeline.At(root, R + d + "[8]/ExplanationTxt"));
            // Only two ExplanationTxt nodes exist, so the NOTE line, though mapped to
            // ExplanationTxt, yields none.
            Assert.Equal(2, root.Resolve(DataSlot.Parse(R + d + "/ExplanationTxt")).Count());
        }

        [Fact]
        public void OtherExpensesCopiesMergeIntoCopyOne()
        {
            var root = Pipeline.Tree("MEF.XX",
                "map U/9/OE/D " + R + "OtherExpensesSchedule/OtherExpensesScheduleGrp/Desc",
                "map U/9/OE/A " + R + "OtherExpensesSchedule/OtherExpensesScheduleGrp/Amt",
                "map U/9/LF/A " + R + "LegalFeesSchedule/Amt",
                "U/9/OE[2]/A = 20",
                "U/9/OE[1]/D = Rent",
                "U/9/LF[3]/A = 5");
            // Source copies 1 and 2 of OE both fill OtherExpensesSchedule[1], and LF copy 3
            // likewise becomes LegalFeesSchedule[1].
            Assert.Equal("Rent", Pipeline.At(root, R + "OtherExpensesSchedule[1]/OtherExpensesScheduleGrp/Desc"));
            Assert.Equal("20", Pipeline.At(root, R + "OtherExpensesSchedule[1]/OtherExpensesScheduleGrp/Amt"));
            Assert.Equal("5", Pipeline.At(root, R + "LegalFeesSchedule[1]/Amt"));
        }

        [Fact]
        public void ScheduleKPartIVTakesFourCopiesPerSourceCopy()
        {
            var root = Pipeline.Tree("MEF.XX",
                "map U/9/K/N " + R + "IRS990ScheduleK/Form990ScheduleKPartIV/BondIssuerName",
                "U/9/K[1]/N[1;1] = A",
                "U/9/K[1]/N[2;2] = B",
                "U/9/K[2]/N[1;1] = C");
            // Four Part IV groups per source copy: copy 2 starts at 5, so C lands at
            // Form990ScheduleKPartIV[5].
            Assert.Equal("A", Pipeline.At(root, R + "IRS990ScheduleK[1]/Form990ScheduleKPartIV[1]/BondIssuerName"));
            Assert.Equal("B", Pipeline.At(root, R + "IRS990ScheduleK[1]/Form990ScheduleKPartIV[2]/BondIssuerName"));
            Assert.Equal("C", Pipeline.At(root, R + "IRS990ScheduleK[2]/Form990ScheduleKPartIV[5]/BondIssuerName"));
        }

        [Fact]
        public void EmptyContractorNamesOf990PFAreRemoved()
        {
            const string g = R + "IRS990PF/OfficerDirTrstKeyEmplInfoGrp/CompensationOfHghstPdCntrctGrp/";
            var xml = Pipeline.Xml("MEF.US.990PF",
                "map U/P/F/P " + g + "PersonNm",
                "map U/P/F/B " + g + "BusinessName/BusinessNameLine1Txt",
                "map U/P/F/E " + g + "BusinessName",
                "U/P/F[1]/P = Pat",
                "U/P/F[2]/P =",
                "U/P/F[2]/B = ACME",
                "U/P/F[3]/E =");
            // Row 2's empty PersonNm and row 3's empty BusinessName are removed, so one of each
            // remains: Pat, and ACME from row 2.
            Assert.Equal(new[] { "Pat" }, xml.Descendants("PersonNm").Select(e => e.Value));
            Assert.Equal(new[] { "ACME" }, xml.Descendants("BusinessName").Select(e => e.Value));
        }

        [Fact]
        public void ScheduleBGroupsAfterCopyOneTakeTheirElementGroup()
        {
            var root = Pipeline.Tree("MEF.XX",
                "map U/9/B/N " + R + "IRS990ScheduleB/ContributorInformationGrp/ContributorName",
                "map U/9/B/P " + R + "IRS990ScheduleB/NonCashPropertyContributionGrp/PropertyDesc",
                "U/9/B[1]/N[1;3] = A",
                "U/9/B[2]/N[1;2] = B",
                "U/9/B[2]/P[1;3] = Car",
                "U/9/B[3]/N[1;2] = C");
            // Copy 1 puts its group in ContributorInformationGrp[1] even though its bracket
            // carries 3. Copies 2 and 3 take the group from the second number, so [1;2] gives 2
            // and [1;3] gives 3.
            Assert.Equal("A", Pipeline.At(root, R + "IRS990ScheduleB[1]/ContributorInformationGrp[1]/ContributorName"));
            Assert.Equal("B", Pipeline.At(root, R + "IRS990ScheduleB[2]/ContributorInformationGrp[2]/ContributorName"));
            Assert.Equal("Car", Pipeline.At(root, R + "IRS990ScheduleB[2]/NonCashPropertyContributionGrp[3]/PropertyDesc"));
            Assert.Equal("C", Pipeline.At(root, R + "IRS990ScheduleB[3]/ContributorInformationGrp[2]/ContributorName"));
        }

        [Fact]
        public void ScheduleBGroupsHeldForOneReturnAreNotWrittenIntoTheNext()
        {
            // One session, so one factory instance, maps two returns in turn: the first holds its
            // copy 2 group back, the second has copy 1 alone.
            var session = EtlHost.CreateSession(EtlHost.Compose(), "MEF.XX");
            // name is both the mapping target and the path resolved in each built tree.
            var name = DataSlot.Parse(R + "IRS990ScheduleB/ContributorInformationGrp/ContributorName");
            var binding = new Binding(DataSlot.Parse("U/9/B/N"), name, null, null);
            foreach (var value in new[] { "A", "B" })
            {
                var source = new DictionaryDataElementSet();
                // Each pass gets a fresh source set, context and builder, so only the shared
                // session can carry state from one return to the next.
                source.Add(new DataElement(DataSlot.Parse(value == "A" ? "U/9/B[2]/N[1;2]" : "U/9/B[1]/N[1;1]"), value, null, 1));
                var context = new DataElementProcessorContext("MEF.XX", session, source, null);
                var builder = new DataSlotMappingNodeBuilder(context);
                DataSlotMapper.Map(context, new[] { binding }, builder);
                // Exactly one value per build: had A's held group been written into B's tree, the
                // second resolve would return both.
                Assert.Equal(new object[] { value }, builder.Build(null).Resolve(name).Select(n => n.Value));
            }
        }
    }
}
