/*
 * Checks the SchARRET rule that removes RetirementAmt2 where both it and TaxableAmt2 are exactly
 * zero.
 */
using System.Linq;
using Xunit;

namespace Sollavo.Etl.Tests.Jobs
{
    public class AgencyARTests
    {
        [Fact]
        public void ARSchARRetDropsARetirementAmt2OnlyWhereBothAmountsAreExactlyZero()
        {
            const string r = "ReturnState/ReturnDataState/SchARRET/";
            // Primary has 0 and 0, so its RetirementAmt2 goes. Spouse has 0.00 as its
            // RetirementAmt2, which does not count as exactly zero, so it stays. TaxableAmt2 is
            // kept in both cases.
            var xml = Pipeline.Xml("MEF.AR",
                "map A/R/F/PT " + r + "Primary/TaxableAmt2", "map A/R/F/PR " + r + "Primary/RetirementAmt2",
                "map A/R/F/ST " + r + "Spouse/TaxableAmt2", "map A/R/F/SR " + r + "Spouse/RetirementAmt2",
                "A/R/F/PT = 0", "A/R/F/PR = 0", "A/R/F/ST = 0", "A/R/F/SR = 0.00");

            var sch = xml.Descendants("SchARRET").Single();
            Assert.Null(sch.Element("Primary").Element("RetirementAmt2"));
            Assert.Equal("0", sch.Element("Primary").Element("TaxableAmt2").Value);
            Assert.Equal("0.00", sch.Element("Spouse").Element("RetirementAmt2").Value);
        }
    }
}
