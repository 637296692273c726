/*
 * Tests Indiana dependent rows: each row index becomes its own copy, and the MEF.IN.RNR target
 * regroups the fields so that each dependent's fields sit together. Input gives two dependents,
 * each with a child number and a first name.
 */
using System.Linq;
using Sollavo.Etl.Model;
using Xunit;

namespace Sollavo.Etl.Tests.Jobs
{
    public class AgencyINTests
    {
        private static readonly string[] Input =
        {
            "map I/1/D/N ReturnState/ReturnDataState/SchINDEP/ChildNumber",
            "map I/1/D/F ReturnState/ReturnDataState/SchINDEP/ChildName/FirstName",
            "I/1/D/N[1;1] = 1", "I/1/D/N[2;2] = 2", "I/1/D/F[1;1] = Ann", "I/1/D/F[2;2] = Bob"
        };

        [Fact]
        public void DepFactoryPutsEachRowOnItsOwnCopy()
        {
            var tree = Pipeline.Tree("MEF.IN", Input);
            // Row [2;2] becomes the second ChildNumber and the second ChildName.
            Assert.Equal("2", Pipeline.At(tree, "ReturnState/ReturnDataState/SchINDEP/ChildNumber[2]"));
            Assert.Equal("Bob", Pipeline.At(tree, "ReturnState/ReturnDataState/SchINDEP/ChildName[2]/FirstName"));
        }

        [Fact]
        public void DepFixupSortsEachDependentsFieldsTogether()
        {
            var xml = Pipeline.Xml("MEF.IN.RNR", Input);
            // Fields are listed per dependent, number then name, giving "1Ann2Bob" and not all
            // numbers first.
            Assert.Equal("1Ann2Bob", string.Concat(xml.Descendants("SchINDEP").Single().Elements().Select(e => e.Value)));

            // Listed field by field, three dependents with an SSN each.
            xml = Pipeline.Xml("MEF.IN.RNR", "map I/1/D/N ReturnState/ReturnDataState/SchINDEP/ChildNumber", "map I/1/D/S ReturnState/ReturnDataState/SchINDEP/ChildSSN",
                "map I/1/D/F ReturnState/ReturnDataState/SchINDEP/ChildName/FirstName", "I/1/D/N[1;1] = 1", "I/1/D/N[2;2] = 2", "I/1/D/N[3;3] = 3",
                "I/1/D/S[1;1] = a", "I/1/D/S[2;2] = b", "I/1/D/S[3;3] = c", "I/1/D/F[1;1] = Ann", "I/1/D/F[2;2] = Bob", "I/1/D/F[3;3] = Cy");
            // With three fields per dependent the order is number, SSN, name for each, giving
            // "1aAnn2bBob3cCy".
            Assert.Equal("1aAnn2bBob3cCy", string.Concat(xml.Descendants("SchINDEP").Single().Elements().Select(e => e.Value)));
        }
    }
}
