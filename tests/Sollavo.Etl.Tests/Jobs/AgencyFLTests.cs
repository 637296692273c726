/*
 * Tests the Florida targets: each estimate target keeps only its own StatePayment, and attachment
 * lines become AttachmentLink elements. Payments maps the FL20ES-2 to FL20ES-5 amounts to one
 * payment path and gives only FL20ES-2 a date. Attachments has no map lines at all: the tests
 * expect them to become links and to leave no ETL element in the output.
 */
using System.Linq;
using Sollavo.Etl.Model;
using Xunit;

namespace Sollavo.Etl.Tests.Jobs
{
    public class AgencyFLTests
    {
        private const string Pay = "ReturnDataState/FinancialTransaction/StatePayment";

        /// <summary>
        /// Because every form maps to the same StatePayment, Single() in the tests fails if a
        /// target keeps more than one payment.
        /// </summary>
        private static readonly string[] Payments =
        {
            "map F/C/FL20ES-2/Amt " + Pay + "/Amount", "map F/C/FL20ES-3/Amt " + Pay + "/Amount",
            "map F/C/FL20ES-4/Amt " + Pay + "/Amount", "map F/C/FL20ES-5/Amt " + Pay + "/Amount", "map F/C/FL20ES-2/Dt " + Pay + "/Date",
            "F/C/FL20ES-2/Amt = 2", "F/C/FL20ES-2/Dt = d2", "F/C/FL20ES-3/Amt = 3", "F/C/FL20ES-4/Amt = 4", "F/C/FL20ES-5/Amt = 5"
        };

        /// <summary>
        /// The second attachment has a Description but no Location, which drives the element-name
        /// check below.
        /// </summary>
        private static readonly string[] Attachments =
        {
            "ETL/System/Attachment[1]/Type = PDF", "ETL/System/Attachment[1]/Location = 3",
            "ETL/System/Attachment[2]/Type = TXT", "ETL/System/Attachment[2]/Description = second"
        };

        [Fact]
        public void FLEstimateEfileVisitorsKeepOnlyTheirOwnPayment()
        {
            var targets = new[] { "MEF.FLC.Est1", "MEF.FLS.Est2", "MEF.FLC.Est3", "MEF.FLS.Est4" };
            // Est n keeps FL20ES-(n+1), across both the FLC and FLS prefixes. For Est1 the date
            // joins the amount, giving "2d2".
            Assert.Equal(new[] { "2d2", "3", "4", "5" }, targets.Select(t => Pipeline.Xml(t, Payments).Descendants("StatePayment").Single().Value));
        }

        [Fact]
        public void FLEstimateSlotPutsEachEstimateFormOnItsOwnCopy()
        {
            var payment = Pipeline.Tree("MEF.FLS.Est3", Payments).Resolve(DataSlot.Parse(Pay)).Single();

            // Est3 keeps FL20ES-4, whose payment sits on copy 3 and holds the value 4.
            Assert.Equal(3, payment.Segment.Copy);
            Assert.Equal("4", payment.Children.Single().Value);
        }

        [Fact]
        public void FloridaAttachmentsBecomeOneAttachmentLinkEach()
        {
            var xml = Pipeline.Xml("MEF.FLP", Attachments);

            Assert.Equal(new[] { "PDF3", "TXTsecond" }, xml.Descendants("AttachmentLink").Select(a => a.Value));
            // The second link holds TypeAttachment then Description. Its missing Location leaves
            // no element behind.
            Assert.Equal(new[] { "TypeAttachment", "Description" }, xml.Descendants("AttachmentLink").Last().Elements().Select(e => e.Name.LocalName));
            Assert.Empty(xml.Descendants("ETL"));
        }

        [Fact]
        public void AttachmentLinkPutsEveryLinkUnderOneBusinessEntity()
        {
            var entity = Pipeline.Xml("MEF.FLC", Attachments).Elements("BusinessEntity").Single();

            // Under MEF.FLC there must be exactly one BusinessEntity, and both links sit inside it
            // in input order.
            Assert.Equal(new[] { "PDF3", "TXTsecond" }, entity.Elements("AttachmentLink").Select(a => a.Value));
        }
    }
}
