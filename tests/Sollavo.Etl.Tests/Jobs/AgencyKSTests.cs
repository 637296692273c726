/*
 * Tests that MEF.KSC merges every SchK120EX copy into copy 1 and orders the assets.
 */
using System.Linq;
using Sollavo.Etl.Model;
using Xunit;

namespace Sollavo.Etl.Tests.Jobs
{
    public class AgencyKSTests
    {
        [Fact]
        public void K120EXMergesCopiesIntoOneScheduleWithAssetsByOriginalRow()
        {
            // The Truck entry of copy 2 has a three-part index ending in 3 and is listed first in
            // the input.
            var tree = Pipeline.Tree("MEF.KSC",
                "map K/1/X/D ReturnState/ReturnDataState/SchK120EX/ExpensingAsset/Description",
                "map K/1/X/T ReturnState/ReturnDataState/SchK120EX/TotalAmt",
                "K/1/X[2]/D[1;1;3] = Truck", "K/1/X[1]/D[1;1] = Drill", "K/1/X[1]/D[2;2] = Saw", "K/1/X[2]/T = 5");
            var schedule = tree.Resolve(DataSlot.Parse("ReturnState/ReturnDataState/SchK120EX")).Single();
            Assert.Equal(1, schedule.Segment.Copy);
            Assert.Equal("5", schedule.Children.Single(c => c.Segment.Id == "TotalAmt").Value);
            // Drill and Saw from copy 1 and Truck from copy 2 end up as ExpensingAsset 1, 2 and 3.
            Assert.Equal(new object[] { "Drill", "Saw", "Truck" }, new[] { 1, 2, 3 }.Select(c =>
                Pipeline.At(tree, "ReturnState/ReturnDataState/SchK120EX/ExpensingAsset[" + c + "]/Description")));
        }
    }
}
