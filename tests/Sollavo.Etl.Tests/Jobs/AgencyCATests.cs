/*
 * Runs CA targets through the pipeline, with each test aimed at one CA rule. The rules cover the
 * irs prefix on Form540 elements, attachments turned into binary attachments, and the document
 * count. Special processing, the choice groups on Schedules D and R, and row numbering on IRS8825
 * are covered as well.
 */
using System.Linq;
using System.Xml.Linq;
using Sollavo.Etl.Model;
using Xunit;

namespace Sollavo.Etl.Tests.Jobs
{
    public class AgencyCATests
    {
        private const string Data = "CA-Return/CA-ReturnData/";

        [Fact]
        public void CA540IRSElementDropsTheIrsPrefixAndKeepsEachFormCopy()
        {
            // Wages is mapped as irs:Wages but comes out as a plain Wages element, and source
            // copies 1 and 2 remain two separate Form540 elements.
            var xml = Pipeline.Xml("MEF.CA",
                "map C/R/540/W " + Data + "Form540/irs:Wages", "map C/R/540/N " + Data + "Form540/Name",
                "C/R/540[1]/W = 100", "C/R/540[1]/N = Ann", "C/R/540[2]/W = 200");

            var forms = xml.Descendants("Form540").ToList();
            Assert.Equal(2, forms.Count);
            Assert.Equal(new[] { "Wages", "Name" }, forms[0].Elements().Select(e => e.Name.LocalName));
            Assert.Equal("200", forms[1].Element("Wages").Value);
        }

        [Fact]
        public void CAAttachmentsBecomeOneBinaryAttachmentEachUnderOneReturnData()
        {
            // These source lines need no map lines. Each copy becomes one CA-BinaryAttachment, all
            // of them under a single CA-ReturnData, and no ETL element is left.
            var xml = Pipeline.Xml("MEF.CAS",
                "ETL/System/Attachment[1]/Type = PDF", "ETL/System/Attachment[1]/Location = 3",
                "ETL/System/Attachment[2]/Type = TXT", "ETL/System/Attachment[2]/Description = second");

            var data = xml.Elements("CA-ReturnData").Single();
            // Each attachment's text is its fields joined together; for example, Type PDF and
            // Location 3 give "PDF3".
            Assert.Equal(new[] { "PDF3", "TXTsecond" }, data.Elements("CA-BinaryAttachment").Select(a => a.Value));
            Assert.Empty(xml.Descendants("ETL"));
        }

        [Fact]
        public void CADocumentCountSubtractsTheHeaderDocumentIds()
        {
            // With a header documentId, the count of 5 drops to 4; with that line removed, it
            // stays at 5.
            var lines = new[] { "map C/R/D/Cnt " + Data + "documentCnt", "map C/R/H/Id CA-Return/CA-ReturnHeader/documentId", "C/R/D/Cnt = 5", "C/R/H/Id = H1" };

            Assert.Equal("4", Pipeline.XmlWithSchema("MEF.CAC", "ca.xsd", lines).Element("CA-ReturnData").Attribute("documentCnt").Value);
            Assert.Equal("5", Pipeline.XmlWithSchema("MEF.CAC", "ca.xsd", lines.Take(3).ToArray()).Element("CA-ReturnData").Attribute("documentCnt").Value);
        }

        [Fact]
        public void CAReturnHeaderSpecialProcessingDropsAnEmptyDisasterAndItsEmptyExplanation()
        {
            var lines = new[]
            {
                "map C/R/H/D CA-Return/CA-ReturnHeader/SpecialProcessing/Disaster",
                "map C/R/H/E CA-Return/CA-ReturnHeader/SpecialProcessing/DisasterExplanation", "C/R/H/D =", "C/R/H/E = fire"
            };

            // The empty Disaster is dropped while its explanation "fire" stays. When the
            // explanation is empty too, both go and SpecialProcessing is left with no children.
            Assert.Equal(new[] { "DisasterExplanation" }, Pipeline.Xml("MEF.CAS", lines).Descendants("SpecialProcessing").Elements().Select(e => e.Name.LocalName));
            lines[3] = "C/R/H/E =";
            Assert.Empty(Pipeline.Xml("MEF.CA", lines).Descendants("SpecialProcessing").Elements());
        }

        [Fact]
        public void CASchDChoiceDropsEmptyCasesOfEachCapitalAsset()
        {
            const string asset = Data + "CAForm540ScheduleD/CapitalAsset/";
            // Copy 1 keeps Various and Gain and drops the empty AcqDate and the Loss of 0. Copy 2
            // keeps AcqDate and Loss and drops the empty Various and Gain.
            var xml = Pipeline.XmlWithSchema("MEF.CA", "ca.xsd",
                "map C/R/D/A " + asset + "AcqDate", "map C/R/D/V " + asset + "Various",
                "map C/R/D/G " + asset + "Gain", "map C/R/D/L " + asset + "Loss",
                "C/R/D[1]/A =", "C/R/D[1]/V = X", "C/R/D[1]/G = 100", "C/R/D[1]/L = 0",
                "C/R/D[2]/A = 2020", "C/R/D[2]/V =", "C/R/D[2]/G =", "C/R/D[2]/L = 5");

            Assert.Equal(new[] { "Various Gain", "AcqDate Loss" },
                xml.Descendants("CapitalAsset").Select(a => string.Join(" ", a.Elements().Select(e => e.Name.LocalName))));
        }

        [Fact]
        public void CASchRChoiceKeepsOneAllowableContributionsColumn()
        {
            const string r6 = Data + "CAScheduleR/ScheduleR6/AllowableContributions";
            // ScheduleR6 keeps a single column: B when B has a value, and A when both are empty.
            var lines = new[] { "map C/R/R6/A " + r6 + "A", "map C/R/R6/B " + r6 + "B", "C/R/R6/A =", "C/R/R6/B = 5" };

            Assert.Equal("AllowableContributionsB", Pipeline.Xml("MEF.CAC", lines).Descendants("ScheduleR6").Elements().Single().Name.LocalName);
            lines[3] = "C/R/R6/B =";
            Assert.Equal("AllowableContributionsA", Pipeline.Xml("MEF.CAP", lines).Descendants("ScheduleR6").Elements().Single().Name.LocalName);
        }

        [Fact]
        public void CAIRS8825NumbersRentalRowsAcrossContinuationSheets()
        {
            const string f = Data + "IRS8825/";
            // Element groups become row copies: St[1;5] on the continuation sheet X8825-2 lands in
            // RentalAddressGrp[5]. The pp value under S/PP is not among the streets. Oth copy 2 in
            // group 1 becomes OtherRentalRealEstExpenseGrp[2] under RentalIncomeExpensesGrp[1].
            var tree = Pipeline.Tree("MEF.CAS",
                "map S/CA/X8825/St " + f + "RentalAddressGrp/Street", "map S/CA/X8825-2/St " + f + "RentalAddressGrp/Street",
                "map S/PP/X8825-2/St " + f + "RentalAddressGrp/Street",
                "map S/CA/X8825/Oth " + f + "RentalIncomeExpensesGrp/OtherRentalRealEstExpenseGrp/Amt",
                "S/CA/X8825[1]/St[1;1] = a", "S/CA/X8825[1]/St[2;2] = b", "S/CA/X8825-2[1]/St[1;5] = e", "S/PP/X8825-2[1]/St[1;6] = pp",
                "S/CA/X8825[1]/Oth[1;1] = 3", "S/CA/X8825[1]/Oth[2;1] = 4");

            Assert.Equal(new object[] { "a", "b", "e" }, tree.Resolve(DataSlot.Parse(f + "RentalAddressGrp/Street")).Select(n => n.Value));
            Assert.Equal("e", Pipeline.At(tree, f + "RentalAddressGrp[5]/Street"));
            Assert.Equal("4", Pipeline.At(tree, f + "RentalIncomeExpensesGrp[1]/OtherRentalRealEstExpenseGrp[2]/Amt"));
        }
    }
}
