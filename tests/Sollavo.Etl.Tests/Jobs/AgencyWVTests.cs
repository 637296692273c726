/*
 * Checks that MEF.WV and MEF.WVC drop SchA120 choice branches that are empty or carry a zero
 * apportionment factor.
 */
using Xunit;

namespace Sollavo.Etl.Tests.Jobs
{
    public class AgencyWVTests
    {
        /// <summary>
        /// Builds input where the Yes branch gets an empty capital and the No branch gets 500 plus
        /// the given factor.
        /// </summary>
        private static string[] Input(string factor)
        {
            const string t = "ReturnState/ReturnDataState/SchA120/TaxableWVOnly/";
            return new[]
            {
                "map W/C/A/Y " + t + "Yes/TaxableCapital",
                "map W/C/A/N " + t + "No/TaxableCapital",
                "map W/C/A/F " + t + "No/ApportionmentFactor",
                "W/C/A/Y =",
                "W/C/A/N = 500",
                "W/C/A/F = " + factor
            };
        }

        [Fact]
        public void EmptyOrZeroChoiceBranchesAreRemoved()
        {
            var only = Pipeline.Xml("MEF.WVC", Input("0.500000")).Element("ReturnDataState").Element("SchA120").Element("TaxableWVOnly");
            Assert.Null(only.Element("Yes"));
            Assert.Equal("500", only.Element("No").Element("TaxableCapital").Value);

            // Under MEF.WV with factor zero, the No branch goes too despite its capital of 500,
            // leaving TaxableWVOnly empty.
            only = Pipeline.Xml("MEF.WV", Input("0.000000")).Element("ReturnDataState").Element("SchA120").Element("TaxableWVOnly");
            Assert.False(only.HasElements);
        }
    }
}
