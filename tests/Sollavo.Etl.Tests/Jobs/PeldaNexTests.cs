/*
 * Checks that under MEF.NE, SchII copies from forms other than NE1040 are numbered after the
 * NE1040 copies.
 */
using System.Linq;
using Sollavo.Etl.Model;
using Xunit;

namespace Sollavo.Etl.Tests.Jobs
{
    public class PeldaNexTests
    {
        [Fact]
        public void SchIICopiesOfOtherFormsFollowTheNE1040Copies()
        {
            var tree = Pipeline.Tree("MEF.NE",
                "map N/1/NE1040-3/A ReturnState/ReturnDataState/SchII/Amt",
                "map N/1/NE2441/A ReturnState/ReturnDataState/SchII/Amt",
                "N/1/NE2441[1]/A = 21", "N/1/NE1040-3[1]/A = 11");
            // Keys each amount by its SchII copy: NE1040-3 copy 1 takes 1 and NE2441 copy 1 takes
            // 2, whatever the input order.
            var copies = tree.Resolve(DataSlot.Parse("ReturnState/ReturnDataState/SchII/Amt")).ToDictionary(a => a.Parent.Segment.Copy, a => a.Value);
            Assert.Equal("11", copies[1]);
            Assert.Equal("21", copies[2]);
        }
    }
}
