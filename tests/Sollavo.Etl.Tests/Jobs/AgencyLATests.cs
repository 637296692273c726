/*
 * Tests that MEF.LA.NONRES removes FederalAGIResident from every SchE copy and leaves other fields
 * in place.
 */
using System.Linq;
using Xunit;

namespace Sollavo.Etl.Tests.Jobs
{
    public class AgencyLATests
    {
        [Fact]
        public void FederalAGIResidentLeavesEveryScheduleE()
        {
            var xml = Pipeline.Xml("MEF.LA.NONRES",
                "map L/N/E/A ReturnState/ReturnDataState/SchE/FederalAGIResident",
                "map L/N/E/W ReturnState/ReturnDataState/SchE/Wages",
                "L/N/E[1]/A = 10", "L/N/E[2]/A = 20", "L/N/E[1]/W = 5");
            Assert.Empty(xml.Descendants("FederalAGIResident"));
            // Both copies survive even though copy 2 held only the removed field.
            Assert.Equal(2, xml.Descendants("SchE").Count());
            Assert.Equal("5", xml.Descendants("Wages").Single().Value);
        }
    }
}
