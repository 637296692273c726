/*
 * Checks that MEF.MTP partner rows and MEF.MTS shareholder rows become one Partners or
 * Shareholders element per source row, with fields of the same row sharing that element.
 */
using System.Linq;
using Sollavo.Etl.Model;
using Xunit;

namespace Sollavo.Etl.Tests.Jobs
{
    public class AgencyMTTests
    {
        [Fact]
        public void PartnerAndShareholderRowsTakeTheirRowAsCopy()
        {
            var tree = Pipeline.Tree("MEF.MTP",
                "map T/P/S/N ReturnState/ReturnDataState/SchIIIPR1/Partners/Name",
                "map T/P/S/P ReturnState/ReturnDataState/SchIIIPR1/Partners/Pct",
                "T/P/S[1]/N[2;2] = Bea", "T/P/S[1]/N[1;1] = Al", "T/P/S[1]/P[2;2] = 40");
            // Sorts by copy so the assert doesn't depend on resolve order. Row 2 holds both N and
            // P, so its children concatenate to "Bea40".
            var rows = tree.Resolve(DataSlot.Parse("ReturnState/ReturnDataState/SchIIIPR1/Partners")).OrderBy(p => p.Segment.Copy);
            Assert.Equal(new[] { "Al", "Bea40" }, rows.Select(p => string.Concat(p.Children.Select(c => c.Value))));

            var xml = Pipeline.Xml("MEF.MTS",
                "map T/MTS/S/N ReturnState/ReturnDataState/SchIIICLT4S/Shareholders/Name",
                "T/MTS/S[1]/N[1;1] = Al", "T/MTS/S[1]/N[2;2] = Bea");
            // Two shareholder rows give two Shareholders elements, in row order.
            Assert.Equal(new[] { "Al", "Bea" }, xml.Descendants("Shareholders").Select(s => s.Value));
        }
    }
}
