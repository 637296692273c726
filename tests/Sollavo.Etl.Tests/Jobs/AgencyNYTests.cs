/*
 * Checks MEF.NY family rules. These cover payment code copies, NOL and household row numbering,
 * which forms each return kind keeps under composition/forms for a claimed form type, amended
 * returns, the business schema location, and merging IT647 pages. Forms and Kept build and read
 * the forms list that most filter tests share.
 */
using System.Linq;
using System.Xml.Linq;
using Sollavo.Etl.Model;
using Sollavo.Etl.Taxes.Efiling.MeF.Model;
using Xunit;

namespace Sollavo.Etl.Tests.Jobs
{
    public class AgencyNYTests
    {
        /// <summary>
        /// Leading space separates source from target in map lines. The forms path is shared by
        /// every form under processBO.
        /// </summary>
        private const string F = " ReturnState/ReturnDataState/processBO/composition/forms/";

        /// <summary>
        /// For each form f, maps N/Y/f/A to forms/f/A and sets it to 1. A non-null type also adds a
        /// header FORM_TYPE/claimed map set to that type. A null type adds no header lines at all.
        /// </summary>
        private static string[] Forms(string header, string type, params string[] forms)
        {
            var lines = forms.SelectMany(f => new[] { "map N/Y/" + f + "/A" + F + f + "/A", "N/Y/" + f + "/A = 1" });
            return lines.Concat(type == null ? new string[0] : new[] { "map N/Y/H/T" + F + header + "/FORM_TYPE/claimed", "N/Y/H/T = " + type }).ToArray();
        }

        /// <summary>
        /// Returns the local names of the children of the single forms element, joined with commas
        /// in document order.
        /// </summary>
        private static string Kept(string target, string[] input)
        {
            return string.Join(",", Pipeline.Xml(target, input).Descendants("forms").Single().Elements().Select(e => e.Name.LocalName));
        }

        /// <summary>
        /// Reads a value below ReturnState by the rest of its path.
        /// </summary>
        private static object V(MefValueNode tree, string path)
        {
            return Pipeline.At(tree, "ReturnState/" + path);
        }

        [Fact]
        public void NoUBAKeepsOnlyTheFirstCopysDisbursementCode()
        {
            const string s = " ReturnState/AuthenticationHeader/FinancialResolution/Submission/";
            // Copy 1's disbursement code 1 is kept and copy 2's code 2 is dropped. The PaymentAmt
            // of 50 from copy 2 is still written.
            var xml = Pipeline.Xml("MEF.NY.NYC", "map N/C/P/C" + s + "NoUBADisbursementCdSubmit", "map N/C/P/A" + s + "PaymentAmt",
                "N/C/P[1]/C = 1", "N/C/P[2]/C = 2", "N/C/P[2]/A = 50");
            Assert.Equal("1", xml.Descendants("NoUBADisbursementCdSubmit").Single().Value);
            Assert.Equal("50", xml.Descendants("PaymentAmt").Single().Value);
        }

        [Fact]
        public void SchNOLDUBTIGivesEachFormCopyABlockOfFiveRows()
        {
            // Fits copy = 5 × (form copy − 1) + original row. Rows 1 and 2 of copy 1 stay 1 and 2,
            // and copy 2 row 1 gives 5 × 1 + 1 = 6.
            var tree = Pipeline.Tree("MEF.NY.NYC", "map N/C/I/Y ReturnState/ReturnDataState/FormNYCNOLDUBTI/SchNOLDUBTI/Year",
                "N/C/I[1]/Y[2;2] = 2021", "N/C/I[1]/Y[1;1] = 2020", "N/C/I[2]/Y[1;1] = 2019");
            Assert.Equal("2020", V(tree, "ReturnDataState/FormNYCNOLDUBTI[1]/SchNOLDUBTI[1]/Year"));
            Assert.Equal("2021", V(tree, "ReturnDataState/FormNYCNOLDUBTI[1]/SchNOLDUBTI[2]/Year"));
            Assert.Equal("2019", V(tree, "ReturnDataState/FormNYCNOLDUBTI[2]/SchNOLDUBTI[6]/Year"));
        }

        [Fact]
        public void SchNOLDUBTPGivesEachFormCopyABlockOfFiveRows()
        {
            // Same rule for the partnership schedule: copy 3 row 4 gives 5 × 2 + 4 = 14.
            var tree = Pipeline.Tree("MEF.NYP.NYC", "map N/C/P/Y ReturnState/ReturnDataState/FormNYCNOLDUBTP/SchNOLDUBTP/Year",
                "N/C/P[1]/Y[2;2] = 2021", "N/C/P[3]/Y[4;4] = 2018");
            Assert.Equal("2021", V(tree, "ReturnDataState/FormNYCNOLDUBTP[1]/SchNOLDUBTP[2]/Year"));
            Assert.Equal("2018", V(tree, "ReturnDataState/FormNYCNOLDUBTP[3]/SchNOLDUBTP[14]/Year"));
        }

        [Fact]
        public void HouseholdRowsGoOnOneIT214ByOriginalRow()
        {
            // Household rows given out of order land on IT214[1] by their original row. The
            // dependent map carries no numbers, so Cy is read from the unnumbered IT201/dependent
            // path.
            var tree = Pipeline.Tree("MEF.NYP.NYC", "map N/Y/H/N" + F + "IT214/IT214HSHLD/N", "map N/Y/D/N" + F + "IT201/dependent/N",
                "N/Y/H[1]/N[2;2] = Jo", "N/Y/H[1]/N[1;1] = Ida", "N/Y/D[1]/N[1;1] = Cy");
            const string p = "ReturnDataState/processBO/composition/forms/";
            Assert.Equal("Ida", V(tree, p + "IT214[1]/IT214HSHLD[1]/N"));
            Assert.Equal("Jo", V(tree, p + "IT214[1]/IT214HSHLD[2]/N"));
            Assert.Equal("Cy", V(tree, p + "IT201/dependent/N"));
        }

        [Fact]
        public void HouseholdRowsOfTwoFormCopiesRunOnUnderOneIT214()
        {
            // With junctions on every level, copy 2 row 1 follows copy 1 row 1 as IT214HSHLD[2]
            // under IT214[1], even though its line comes first.
            var tree = Pipeline.Tree("MEF.NYP", "map N/Y/H*/N*" + F + "IT214*/IT214HSHLD*/N", "N/Y/H[2]/N[1;1] = Al", "N/Y/H[1]/N[1;1] = Ida");
            const string p = "ReturnDataState/processBO/composition/forms/IT214[1]/";
            Assert.Equal("Ida", V(tree, p + "IT214HSHLD[1]/N"));
            Assert.Equal("Al", V(tree, p + "IT214HSHLD[2]/N"));
        }

        [Fact]
        public void NYFKeepsExtensionFormsOnlyOnAnExtension()
        {
            // With no claimed type, MEF.NYF keeps IT205 and drops IT370PF. The extension target
            // with type 371 keeps IT370PF and the header and drops IT205.
            Assert.Equal("IT205", Kept("MEF.NYF", Forms("rtnHeader", null, "IT205", "IT370PF")));
            Assert.Equal("IT370PF,rtnHeader", Kept("MEF.NYF.EXT", Forms("rtnHeader", "371", "IT205", "IT370PF")));
        }

        [Fact]
        public void NYPKeeps204HeaderAndDropsLLFormsOrKeepsExtensionOnly()
        {
            // An empty claimed type leaves no rtnHeader and drops IT204LL. Type 204 keeps the
            // header but still drops IT204LL. The extension with 371 keeps only IT370PF and the
            // header.
            Assert.Equal("IT204,IT370PF", Kept("MEF.NYP", Forms("rtnHeader", "", "IT204", "IT204LL", "IT370PF")));
            Assert.Equal("IT204,rtnHeader", Kept("MEF.NYP", Forms("rtnHeader", "204", "IT204", "IT204LL")));
            Assert.Equal("IT370PF,rtnHeader", Kept("MEF.NYP.EXT", Forms("rtnHeader", "371", "IT204", "IT370PF")));
        }

        [Fact]
        public void NYPLLKeepsThe244HeaderAndLLForms()
        {
            // Type 244 keeps the header and IT204LL and drops IT204. Type 204 on this target drops
            // the header but keeps IT204LL.
            Assert.Equal("IT204LL,rtnHeader", Kept("MEF.NYP.LLC", Forms("rtnHeader", "244", "IT204", "IT204LL")));
            Assert.Equal("IT204LL", Kept("MEF.NYP.LLC", Forms("rtnHeader", "204", "IT204LL")));
        }

        [Fact]
        public void NYSKeepsCT5AndCT54OnlyOnAnExtension()
        {
            // Type 3 drops CT5 and ct54. The extension with 457 keeps both and drops CT3S. Form
            // names keep the case they were mapped with.
            Assert.Equal("CT3S,CTRtnHeader", Kept("MEF.NYS", Forms("CTRtnHeader", "3", "CT3S", "CT5", "ct54")));
            Assert.Equal("CT5,ct54,CTRtnHeader", Kept("MEF.NYS.EXT", Forms("CTRtnHeader", "457", "CT3S", "CT5", "ct54")));
        }

        [Fact]
        public void NYCKeepsOnlyCT5On455AndDropsItOtherwise()
        {
            // The extension with 455 keeps ct5 and drops CT3S. Type 3 keeps CT3S and drops ct5.
            Assert.Equal("ct5,CTRtnHeader", Kept("MEF.NYC.EXT", Forms("CTRtnHeader", "455", "CT3S", "ct5")));
            Assert.Equal("CT3S,CTRtnHeader", Kept("MEF.NYC", Forms("CTRtnHeader", "3", "CT3S", "ct5")));
        }

        [Fact]
        public void AmendedFactoryKeepsTheHighestFormCopy()
        {
            // Copy 2's line comes first, and the single IT203X written holds copy 2's value.
            var xml = Pipeline.Xml("MEF.NY.NRAMEND", "map N/X/IT203X/A" + F + "IT203X/A", "N/X/IT203X[2]/A = 2", "N/X/IT203X[1]/A = 1");
            Assert.Equal("2", xml.Descendants("IT203X").Single().Value);
        }

        [Fact]
        public void AmendedVisitorDropsTheFormsExcludedForTheClaimedType()
        {
            // Type 361 drops IT201 and IT370, type 363 on the nonresident amendment drops IT203
            // and IT370, and type 201 keeps all three forms.
            Assert.Equal("IT203,rtnHeader", Kept("MEF.NY.AMEND", Forms("rtnHeader", "361", "IT201", "IT203", "IT370")));
            Assert.Equal("IT201,rtnHeader", Kept("MEF.NY.NRAMEND", Forms("rtnHeader", "363", "IT201", "IT203", "IT370")));
            Assert.Equal("IT201,IT370,rtnHeader", Kept("MEF.NY.AMEND", Forms("rtnHeader", "201", "IT201", "IT370")));
        }

        [Fact]
        public void BusinessRootGetsTheSchemaLocationOfItsNamespace()
        {
            // The root gets an xsi:schemaLocation built from its namespace and the NY state schema
            // path.
            var xml = Pipeline.XmlWithSchema("MEF.NYP.LLC", "ny-root.xsd", "map N/Y/R/A ReturnState/A", "N/Y/R/A = 1");
            XNamespace xsi = "http://www.w3.org/2001/XMLSchema-instance";
            Assert.Equal("urn:ny NYS_MefCorp_Schema\\NYS_Mef_CT_Schema_Library_Ver2.1\\NysReturnState.xsd", (string)xml.Attribute(xsi + "schemaLocation"));
        }

        [Fact]
        public void IT647FormsShareOneIT647()
        {
            // Source forms NY647-1 and ny647-a both map into IT647. One IT647 is written holding A
            // then B.
            var xml = Pipeline.Xml("MEF.NY", "map N/I/NY647-1/E" + F + "IT647/E1", "map N/I/ny647-a/E" + F + "IT647/EA",
                "N/I/NY647-1/E = A", "N/I/ny647-a/E = B");
            Assert.Equal("AB", xml.Descendants("IT647").Single().Value);
        }
    }
}
