/*
 * Runs the composed host with the real agency plug-ins, using small mapping scripts passed through
 * the Pipeline helper. The tests cover which slot factory a session picks for a destination, and
 * how a starred binding segment moves the copy number. They also check that root visitors rewrite
 * values, that output keeps sibling order and schema namespaces, and that elements declared in an
 * included schema file are still described.
 */
using System.Linq;
using System.Xml.Linq;
using Sollavo.Etl.AgencyCO;
using Sollavo.Etl.AgencyCT;
using Sollavo.Etl.AgencyOH;
using Sollavo.Etl.Example;
using Sollavo.Etl.Processing.Custom;
using Xunit;

namespace Sollavo.Etl.Tests.Core
{
    public class HostTests
    {
        /// <summary>
        /// Composes the host, opens a session for the target and asks it for the factory of one
        /// destination slot; null comes back when no factory matches.
        /// </summary>
        private static object Factory(string target, string destination)
        {
            return EtlHost.CreateSession(EtlHost.Compose(), target).GetSlotFactory(DataSlot.Parse(destination));
        }

        [Fact]
        public void TheLongestFactoryPathAtASegmentBoundaryWinsForTheExactTarget()
        {
            const string forms = "ReturnState/ReturnDataState/WithholdingForms/";
            Assert.IsType<Colorado1040W2GStateTaxGrpSlotFactory>(Factory("MEF.CO", forms + "IRSW2G/StateTax"));
            Assert.IsType<Colorado1040W2StateTaxGrpSlotFactory>(Factory("MEF.CO", forms + "IRSW2/StateTax"));
            // IRSW2GX begins with IRSW2 but is a different segment, so neither IRSW2 factory takes
            // it and the CO withholding-form factory is chosen instead.
            Assert.IsType<COWithholdingFormSlotFactory>(Factory("MEF.CO", forms + "IRSW2GX/StateTax"));
            Assert.Equal("COTaxesPaidCustomFormGroupSlotFactory", Factory("MEF.CO", "ReturnState/ReturnDataState/FormCO104CR/TaxPaidOtherStates/Tax").GetType().Name);
            Assert.IsType<OHFormSD100SlotFactory>(Factory("MEF.OH", "ReturnState/ReturnDataState/FormSD100/Line"));
            Assert.IsType<CTSupWithholdingResFactory>(Factory("MEF.CT", "ReturnState/ReturnDataState/FormCT1040/TaxWithheld/SupplementalWithholdings/X"));
            // FormCT1040NRPY begins with FormCT1040 but its segment differs, so no factory
            // matches.
            Assert.Null(Factory("MEF.CT", "ReturnState/ReturnDataState/FormCT1040NRPY/TaxWithheld/SupplementalWithholdings/X"));
            // The target must match exactly, so MEF.CO.X gets none of the MEF.CO factories.
            Assert.Null(Factory("MEF.CO.X", forms + "IRSW2/StateTax"));
        }

        [Fact]
        public void AStarredBindingSegmentIsAJunctionThatTakesTheSourceJunctionCopy()
        {
            // F* and G* mark junction segments. With the star, source copy 3 on F lands on G.
            // Without it, the copy lands on T, the segment at the same depth as F.
            var marked = Pipeline.Tree("MEF.ZZ", "map A/B/F*/V R/S/T/G*/V", "A/B/F[3]/V = x");
            var plain = Pipeline.Tree("MEF.ZZ", "map A/B/F/V R/S/T/G/V", "A/B/F[3]/V = x");

            Assert.Equal("x", Pipeline.At(marked, "R/S[1]/T[1]/G[3]/V"));
            Assert.Equal("x", Pipeline.At(plain, "R/S[1]/T[3]/G[1]/V"));
        }

        [Fact]
        public void VisitorsForAllTargetsRunOnceOnTheRootWhenTheirPathResolves()
        {
            // The mapped value comes out rewritten, which shows that a visitor registered for
            // every target ran on the root.
            var xml = Pipeline.Xml("MEF.ZZ",
                "map V/H/C ReturnState/AuthenticationHeader/VendorCustomerNum",
                "V/H/C = 1234560123456");

            Assert.Equal("123456ABCDEF6", xml.Element("AuthenticationHeader").Element("VendorCustomerNum").Value);
        }

        [Fact]
        public void SiblingsFollowOutputOrderAndAttributesCarryTheirNamespace()
        {
            // Reads the example input by a path relative to the test's working directory.
            var output = Pipeline.Run("MEF.MA", System.IO.File.ReadAllLines("../../../../../example/ma-w2.txt"));
            // The children of the W-2 form must follow output order, not the order of the input
            // lines.
            Assert.Equal(new[] { "EmployeeName", "EmployerNameControl", "Wages" },
                XElement.Parse(output).Descendants("MADORFormIRSW2").First().Elements().Select(e => e.Name.LocalName));

            // With a schema loaded, the root and its elements take the schema's target namespace.
            // The schemaLocation attribute sits in the XML Schema instance namespace and begins
            // with that namespace followed by a file location.
            var xml = Pipeline.XmlWithSchema("MEF.MA", "ma.xsd",
                "map M/F/MA1/Wages ReturnState/ReturnDataState/MADORForm1/Wages",
                "map M/F/MA1/Version ReturnState/ReturnDataState/MADORForm1/formVersion",
                "M/F/MA1/Wages = 10",
                "M/F/MA1/Version = 2026");
            XNamespace ma = "http://www.mass.gov/dor/efile";
            XNamespace xsi = "http://www.w3.org/2001/XMLSchema-instance";
            Assert.Equal(ma + "ReturnState", xml.Name);
            Assert.StartsWith("http://www.mass.gov/dor/efile file:", xml.Attribute(xsi + "schemaLocation").Value);
            var form = xml.Element(ma + "ReturnDataState").Element(ma + "MADORForm1");
            // formVersion became an attribute with no namespace, while Wages stays a qualified
            // element.
            Assert.Equal("2026", form.Attribute("formVersion").Value);
            Assert.Equal("10", form.Element(ma + "Wages").Value);
        }

        [Fact]
        public void AnIncludedSchemaFileDescribesTheElementsItDeclares()
        {
            // The elements here are described only through a file that included-main.xsd includes,
            // yet they still get the urn:t namespace and formVersion still becomes an attribute.
            var xml = Pipeline.XmlWithSchema("MEF.ZZ", "included-main.xsd",
                "map M/F/W/Wages ReturnState/ReturnDataState/MADORFormIRSW2/Wages",
                "map M/F/W/Version ReturnState/ReturnDataState/MADORFormIRSW2/formVersion",
                "M/F/W/Wages = 10",
                "M/F/W/Version = 2026");
            XNamespace t = "urn:t";
            var form = xml.Element(t + "ReturnDataState").Element(t + "MADORFormIRSW2");
            Assert.Equal("2026", form.Attribute("formVersion").Value);
            Assert.Equal("10", form.Element(t + "Wages").Value);
        }
    }
}
