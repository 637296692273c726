/*
 * Runs three AL targets through the pipeline. Schedule 65P fields from any copy are gathered into
 * copy 1, and a business shareholder name is wrapped into BusinessData/Name by way of the schema.
 * Filing-history date values lose their time part.
 */
using System.Linq;
using System.Xml.Linq;
using Sollavo.Etl.Model;
using Sollavo.Etl.Taxes.Efiling.MeF.Model;
using Xunit;

namespace Sollavo.Etl.Tests.Jobs
{
    public class AgencyALTests
    {
        private const string R = "ReturnState/ReturnDataState/";

        [Fact]
        public void Schedule65PFieldsOfAllCopiesJoinCopyOne()
        {
            // The Total comes from source copy 2 and the name from copy 1, yet a single Sch65P
            // holds both.
            var root = Pipeline.Tree("MEF.ALP",
                "map A/L/S/Name " + R + "Sch65P/Partner/Name",
                "map A/L/S/Tot " + R + "Sch65P/Total",
                "A/L/S[2]/Tot = 7",
                "A/L/S[1]/Name[1;1] = Ann");
            Assert.Single(root.Resolve(DataSlot.Parse(R + "Sch65P")));
            Assert.Equal("7", Pipeline.At(root, R + "Sch65P[1]/Total"));
            Assert.Equal("Ann", Pipeline.At(root, R + "Sch65P[1]/Partner/Name"));
        }

        [Fact]
        public void ABusinessShareholderNameIsCopiedIntoBusinessDataWithItsSchemaInfo()
        {
            XNamespace al = "urn:al";
            // The schema file supplies the urn:al namespace and the structure the name is moved
            // into.
            var k1s = Pipeline.XmlWithSchema("MEF.AL", "al-k1.xsd",
                "map A/L/K/Biz " + R + "ScheduleK1/PartII/ShareholderName/BusinessNameLine1",
                "map A/L/K/Amt " + R + "ScheduleK1/Amount",
                "A/L/K[1]/Biz = Acme",
                "A/L/K[2]/Amt = 5").Descendants(al + "ShareholderName").ToList();
            Assert.Equal("Acme", k1s[0].Element(al + "BusinessData").Element(al + "Name").Element(al + "BusinessNameLine1").Value);
            // The second K-1 has only an Amount, so its ShareholderName is written empty.
            Assert.True(k1s[1].IsEmpty);
        }

        [Fact]
        public void SubmissionDatesLoseTheirTimeAndOtherValuesPassUnchanged()
        {
            // The original state submission value keeps only its date part, and the empty federal
            // value stays empty.
            var history = Pipeline.Xml("MEF.ALC",
                "map A/H/F/Orig ReturnState/AuthenticationHeader/FilingHistory/StateSubmissionIdDateOrig",
                "map A/H/F/Fed ReturnState/AuthenticationHeader/FilingHistory/FederalOriginalSubmissionIdDt",
                "A/H/F/Orig = 12/31/2019 00:00:00",
                "A/H/F/Fed =").Descendants("FilingHistory").Single();
            Assert.Equal("12/31/2019", history.Element("StateSubmissionIdDateOrig").Value);
            Assert.Equal("", history.Element("FederalOriginalSubmissionIdDt").Value);
        }
    }
}
