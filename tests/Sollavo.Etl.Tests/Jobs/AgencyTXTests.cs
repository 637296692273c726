/*
 * Checks that MEF.TXC Form05-166 and MEF.TXP Form05-175 spread source rows over form copies in
 * blocks of three per source level.
 */
using System.Linq;
using Sollavo.Etl.Model;
using Xunit;

namespace Sollavo.Etl.Tests.Jobs
{
    public class AgencyTXTests
    {
        // Copy = 3 * (level - 1) + original row, the level being the source form copy.
        private static string Copies(string target, string form)
        {
            var tree = Pipeline.Tree(target, "map T/F/S/N ReturnState/ReturnDataState/" + form + "/N",
                "T/F/S[2]/N[3;3] = C", "T/F/S[1]/N[1;1] = A", "T/F/S[1]/N[2;2] = B");
            // Gives one "copy+value" per form copy in resolve order. S[2] row 3 gives 3 × 1 + 3 =
            // 6, so "6C" comes first, like its input line.
            return string.Join(",", tree.Resolve(DataSlot.Parse("ReturnState/ReturnDataState/" + form)).Select(f => f.Segment.Copy + f.Children.Single().Value.ToString()));
        }

        [Fact]
        public void Form05166SpreadsRowsOverBlocksOfThreeCopies()
        {
            Assert.Equal("6C,1A,2B", Copies("MEF.TXC", "Form05-166"));
        }

        [Fact]
        public void Form05175SpreadsRowsOverBlocksOfThreeCopies()
        {
            Assert.Equal("6C,1A,2B", Copies("MEF.TXP", "Form05-175"));
        }
    }
}
