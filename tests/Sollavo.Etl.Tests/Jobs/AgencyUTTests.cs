/*
 * Checks that the MEF.UT target spreads TC40W withholding rows over four target copies per source
 * copy, while totals stay on the source copy.
 */
using System.Linq;
using Sollavo.Etl.Model;
using Xunit;

namespace Sollavo.Etl.Tests.Jobs
{
    public class AgencyUTTests
    {
        [Fact]
        public void TC40WFormsTakeFourCopiesPerSourceCopy()
        {
            const string w = "ReturnState/ReturnDataState/SchTC40W";
            var root = Pipeline.Tree("MEF.UT",
                "map U/T/W/Ein " + w + "/Withholding/Form1099/EIN",
                "map U/T/W/W2 " + w + "/Withholding/FormW2/EIN",
                "map U/T/W/Tot " + w + "/Withholding/Total",
                "U/T/W[2]/Ein[3;3] = C",
                "U/T/W[1]/Ein[1;1] = A",
                "U/T/W[2]/Ein[2;2] = B",
                "U/T/W[1]/W2[3;3] = D",
                "U/T/W[1]/Tot = 9");
            string At(string path) => (string)Pipeline.At(root, w + path);
            Assert.Equal("A", At("[1]/Withholding/Form1099[1]/EIN"));
            // Source copy 2 starts at target copy 4 × (2 − 1) + 1 = 5. Its index 2 therefore lands
            // at 6 and index 3 at 7, while copy 1 keeps its own index.
            Assert.Equal("B", At("[2]/Withholding/Form1099[6]/EIN"));
            Assert.Equal("C", At("[2]/Withholding/Form1099[7]/EIN"));
            Assert.Equal("D", At("[1]/Withholding/FormW2[3]/EIN"));
            Assert.Equal("9", At("[1]/Withholding/Total"));
        }
    }
}
