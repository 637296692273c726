/*
 * Runs BB targets through the pipeline. Empty children of each attachment are dropped on both
 * forms. The 5500 job keeps the header and the short form once a short-form source is mapped, and
 * otherwise keeps the header and the long form.
 */
using System.Linq;
using Xunit;

namespace Sollavo.Etl.Tests.Jobs
{
    public class AgencyBBTests
    {
        [Fact]
        public void BinaryAttachmentDropsEmptyChildrenOfEveryAttachmentOnBothForms()
        {
            var xml = Pipeline.Xml("MEF.BB.AX",
                "map B/F/A/N Filing/FilingData/Attachments/Attachment/Name",
                "map B/F/A/D Filing/FilingData/Attachments/Attachment/Desc",
                "map B/F/S/D Filing/ShortFormData/Attachments/Attachment/Desc",
                "B/F/A[1]/N = a1", "B/F/A[1]/D =", "B/F/A[2]/N = a2", "B/F/A[2]/D = d2", "B/F/S/D =");

            // Attachment 1 loses its empty Desc and attachment 2 keeps both values; the short
            // form's single Desc was empty, so none remains.
            Assert.Equal(new[] { "a1", "a2d2" }, xml.Descendants("Attachment").Take(2).Select(a => a.Value));
            Assert.Equal(new[] { "Name" }, xml.Descendants("Attachment").First().Elements().Select(e => e.Name.LocalName));
            Assert.Empty(xml.Element("ShortFormData").Descendants("Desc"));
        }

        [Fact]
        public void Custom5500KeepsTheHeaderAndOnlyTheShortFormOnceAShortFormSourceIsMapped()
        {
            var lines = new[]
            {
                "map B/5500/H/Ein Filing/FilingHeader/EIN", "map B/5500/A/N Filing/FilingData/PlanName",
                "map B/5500SF-1/A/N Filing/ShortFormData/PlanName", "B/5500/H/Ein = 12", "B/5500/A/N = long", "B/5500SF-1/A/N = short"
            };

            // The same script is run with and without its last line, the short-form value, which
            // decides which data section survives.
            var shortForm = Pipeline.Xml("MEF.BB", lines);
            var longForm = Pipeline.Xml("MEF.BB", lines.Take(5).ToArray());

            Assert.Equal(new[] { "FilingHeader", "ShortFormData" }, shortForm.Elements().Select(e => e.Name.LocalName));
            Assert.Equal("short", shortForm.Element("ShortFormData").Value);
            Assert.Equal(new[] { "FilingHeader", "FilingData" }, longForm.Elements().Select(e => e.Name.LocalName));
            // The header survives in the long-form case too.
            Assert.Equal("12", longForm.Element("FilingHeader").Element("EIN").Value);
        }
    }
}
