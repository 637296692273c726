/*
 * Tests Massachusetts output details: reference document id numbering, the schemaLocation
 * attribute, and W2 fields that must land back on their own copy. XmlWithSchema is used where the
 * result depends on the ma.xsd schema. R prefixes every output path.
 */
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Sollavo.Etl.Tests.Jobs
{
    public class AgencyMATests
    {
        private const string R = "ReturnState/ReturnDataState/";

        [Fact]
        public void ReferenceDocumentIdsRunOverDependentsThenTaxpayerThenSpouseInsurance()
        {
            var xml = Pipeline.XmlWithSchema("MEF.MA", "ma.xsd",
                "map M/F/DI/Name " + R + "SchDI/Dependent/Name",
                "map M/F/HC/Sp " + R + "SchHC/SpouseHI/Insurance",
                "map M/F/HC/Tp " + R + "SchHC/YourHI/Insurance",
                "M/F/HC/Sp = Red",
                "M/F/DI[1]/Name = Kim",
                "M/F/DI[2]/Name = Lee",
                "M/F/HC/Tp = Blue");
            // Maps each element's text to its id, so the test values must be unique.
            var ids = xml.Descendants().Where(e => e.Attribute("referenceDocumentId") != null)
                .ToDictionary(e => e.Value, e => e.Attribute("referenceDocumentId").Value);
            // Ids follow dependents, then taxpayer, then spouse: Kim 1, Lee 2, Blue 3, Red 4,
            // although the spouse value is given first.
            Assert.Equal(new[] { "MARDID1", "MARDID2", "MARDID3", "MARDID4" }, new[] { "Kim", "Lee", "Blue", "Red" }.Select(v => ids[v]));
        }

        [Fact]
        public void SchemaLocationPairsTheNamespaceWithTheSchemaPathLessData()
        {
            var xml = Pipeline.XmlWithSchema("MEF.MA", "ma.xsd",
                "map M/F/MA1/Wages " + R + "MADORForm1/Wages",
                "M/F/MA1/Wages = 10");
            // The attribute holds the namespace and the schema path separated by a space.
            var location = xml.Attribute(XNamespace.Get("http://www.w3.org/2001/XMLSchema-instance") + "schemaLocation").Value.Split(' ');
            Assert.Equal("http://www.mass.gov/dor/efile", location[0]);
            Assert.EndsWith("net10.0//ma.xsd", location[1]);
        }

        [Fact]
        public void W2NamesAndStateIdsAreHeldBackAndRejoinTheirOwnCopy()
        {
            var xml = Pipeline.Xml("MEF.MA",
                "map MA/1040/MAW2/EmployeeName " + R + "MADORFormIRSW2/EmployeeName",
                "map MA/1040/MAW2/EmployersStateIdNumber " + R + "MADORFormIRSW2/EmployersStateIdNumber",
                "map MA/1040/MAW2/Wages " + R + "MADORFormIRSW2/Wages",
                "MA/1040/MAW2[2]/EmployeeName = Bo",
                "MA/1040/MAW2[2]/Wages = 20",
                "MA/1040/MAW2[1]/EmployersStateIdNumber = 11",
                "MA/1040/MAW2[1]/Wages = 10");
            // Copy 2's name and copy 1's state id each join their own copy's wages, giving "Bo20"
            // then "1110".
            Assert.Equal(new[] { "Bo20", "1110" }, xml.Descendants("MADORFormIRSW2").Select(f => f.Value));
        }
    }
}
