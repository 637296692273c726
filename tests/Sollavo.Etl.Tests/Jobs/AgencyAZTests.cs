/*
 * Checks that an empty AmtOwed on Form140 or Form140NR is dropped only when the refund amount is
 * empty as well.
 */
using System.Xml.Linq;
using Xunit;

namespace Sollavo.Etl.Tests.Jobs
{
    public class AgencyAZTests
    {
        [Fact]
        public void AnEmptyAmountOwedGoesOnlyWhenTheRefundIsEmptyToo()
        {
            var data = Pipeline.Xml("MEF.AZ",
                "map A/F/R/Owed ReturnState/ReturnDataState/Form140/AmtOwed",
                "map A/F/R/Ref ReturnState/ReturnDataState/Form140/RefundAmt",
                "map A/F/N/Owed ReturnState/ReturnDataState/Form140NR/AmtOwed",
                "map A/F/N/Ref ReturnState/ReturnDataState/Form140NR/RefundAmt",
                "A/F/R/Owed =",
                "A/F/R/Ref =",
                "A/F/N/Owed =",
                "A/F/N/Ref = 5").Element("ReturnDataState");
            // Form140 has both amounts empty, so AmtOwed goes while RefundAmt stays. Form140NR has
            // a refund of 5, so its empty AmtOwed is kept.
            Assert.Null(data.Element("Form140").Element("AmtOwed"));
            Assert.NotNull(data.Element("Form140").Element("RefundAmt"));
            Assert.NotNull(data.Element("Form140NR").Element("AmtOwed"));
        }
    }
}
