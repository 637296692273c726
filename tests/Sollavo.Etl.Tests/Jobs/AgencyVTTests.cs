/*
 * Checks that MEF.VT appends section 3 credits as the next Sch112VtCredits copy after section 1,
 * while the form total stays single.
 */
using System.Linq;
using Sollavo.Etl.Model;
using Xunit;

namespace Sollavo.Etl.Tests.Jobs
{
    public class AgencyVTTests
    {
        [Fact]
        public void SectionsThreeAndFourTakeTheNextCreditsCopy()
        {
            const string f = "ReturnState/ReturnDataState/FormIN112";
            var root = Pipeline.Tree("MEF.VT",
                "map V/I/VT112-1/C " + f + "/Sch112VtCredits/Credit",
                "map V/I/VT112-3/C " + f + "/Sch112VtCredits/Credit",
                "map V/I/VT112-3/T " + f + "/Total",
                "V/I/VT112-3[1]/C = 30",
                "V/I/VT112-1[1]/C = 10",
                "V/I/VT112-3[1]/T = 40");
            string At(string path) => (string)Pipeline.At(root, f + path);
            // VT112-1 copy 1 fills Sch112VtCredits[1], so VT112-3 copy 1 moves to [2] even though
            // its line comes first in the input.
            Assert.Equal("10", At("[1]/Sch112VtCredits[1]/Credit"));
            Assert.Equal("30", At("[1]/Sch112VtCredits[2]/Credit"));
            Assert.Equal("40", At("[1]/Total"));
        }
    }
}
