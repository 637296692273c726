using System.Linq;
using Xunit;

namespace Sollavo.Etl.Tests.Jobs
{
    public class AgencyOKTests
    {
        // Rows are re-added by form copy, then row, on schedule copy 1, so the last row of a form copy wins.
        private static string[] Rows(string target, string schedule)
        {
            return Pipeline.Xml(target, "map O/5/S/A ReturnState/ReturnDataState/FormOK511/" + schedule + "/A",
                "O/5/S[1]/A[2;2] = 20", "O/5/S[1]/A[1;1] = 10", "O/5/S[2]/A[1;1] = 30").Descendants("A").Select(a => a.Value).ToArray();
        }

        [Fact]
        public void IncomeScheduleTakesTheLastRowOfEachFormCopy()
        {
            Assert.Equal(new[] { "20", "30" }, Rows("MEF.OK", "PartOne/OutOfStateIncomeAdditionalSch"));
        }

        [Fact]
        public void LossesScheduleTakesTheLastRowOfEachFormCopy()
        {
            Assert.Equal(new[] { "20", "30" }, Rows("MEF.OK.NONRES", "Schedule511-B/OutOfStateLossesAdditionalSch"));
        }
    }
}
