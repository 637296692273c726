/*
 * Tests two Georgia numbering rules: partner rows continue across Form700 copies in blocks of
 * seventeen, and credit rows are split into groups of three pass-through entries.
 */
using System.Linq;
using Sollavo.Etl.Model;
using Xunit;

namespace Sollavo.Etl.Tests.Jobs
{
    public class AgencyGATests
    {
        [Fact]
        public void GAForm700Sch3NumbersPartnerRowsInBlocksOfSeventeenPerCopy()
        {
            const string p = "ReturnState/ReturnDataState/Form700/Sch4/PartnerInfo/PartnerData";
            var tree = Pipeline.Tree("MEF.GAP", "map G/P/F700/N " + p + "/Name",
                "G/P/F700[1]/N[1;1] = a", "G/P/F700[1]/N[2;2] = b", "G/P/F700[2]/N[3;3] = c");

            // Rows 1 and 2 of copy 1 keep copies 1 and 2. Row 3 of copy 2 becomes 20, which is 17
            // + 3.
            Assert.Equal(new[] { 1, 2, 20 }, tree.Resolve(DataSlot.Parse(p)).Select(n => n.Segment.Copy));
            Assert.Equal(new object[] { "a", "b", "c" }, tree.Resolve(DataSlot.Parse(p + "/Name")).Select(n => n.Value));
        }

        [Fact]
        public void GASch2CreditsGroupsCreditRowsByThreesIntoPassThroughEntries()
        {
            const string f = "ReturnState/ReturnDataState/FormGA500/";
            const string c = f + "Sch2Credits/PassThruCreditInfo/CreditOriginationInfo";
            var tree = Pipeline.Tree("MEF.GA", "map G/I/G500/Amt " + c + "/Amount", "map G/I/G500/Wg " + f + "Wages",
                "G/I/G500/Wg = 9", "G/I/G500/Amt[1;1] = a", "G/I/G500/Amt[2;5] = b", "G/I/G500/Amt[3;7] = c");

            // The second index picks the place: index 5 gives entry (5-1)/3+1 = 2, row (5-1)%3+1 =
            // 2, and index 7 gives 3/1.
            Assert.Equal(new[] { "1/1", "2/2", "3/1" }, tree.Resolve(DataSlot.Parse(c)).Select(n => n.Parent.Segment.Copy + "/" + n.Segment.Copy));
            // Wages sits outside the credit rows, so the grouping must leave it at 9.
            Assert.Equal("9", Pipeline.At(tree, f + "Wages"));
        }
    }
}
