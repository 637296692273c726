/*
 * Checks how the MEF.NM target turns ETL/System attachment entries into BinaryAttachment elements.
 * It also checks how the attachment visitor gives the PITCGList attachment a prefixed documentId
 * and points each WksChildCare PITCGAttachment at it through referenceDocumentId.
 */
using System.Linq;
using Xunit;

namespace Sollavo.Etl.Tests.Jobs
{
    public class AgencyNMTests
    {
        /// <summary>
        /// Two attachments with Type, Description and Location. The first is PITCGList at location
        /// 3, and the second is a PDF at location 4 with an empty description.
        /// </summary>
        private static readonly string[] Attachments =
        {
            "ETL/System/Attachment[1]/Type = PITCGList", "ETL/System/Attachment[1]/Description = Kids", "ETL/System/Attachment[1]/Location = 3",
            "ETL/System/Attachment[2]/Type = PDF", "ETL/System/Attachment[2]/Description =", "ETL/System/Attachment[2]/Location = 4"
        };

        [Fact]
        public void IndividualProcessorMapsEachSystemAttachmentOnce()
        {
            var xml = Pipeline.Xml("MEF.NM", Attachments);
            Assert.Equal(new[] { "BinaryAttachment", "BinaryAttachment" }, xml.Elements().Select(e => e.Name.LocalName));
            // Without a child-care entry, the PITCGList attachment's children are its type,
            // description and location in that order. The empty PDF description stays as an empty
            // value.
            Assert.Equal(new[] { "PITCGList", "Kids", "3" }, xml.Elements().First().Elements().Select(e => e.Value));
            Assert.Equal(new[] { "PDF", "", "4" }, xml.Elements().Last().Elements().Select(e => e.Value));
        }

        [Fact]
        public void AttachmentVisitorLinksTheChildListToItsPITCGAttachment()
        {
            var xml = Pipeline.Xml("MEF.NM", Attachments.Concat(new[] {
                "map N/P/W/A ReturnState/ReturnDataState/WksChildCare/PITCGAttachment", "N/P/W/A = list" }).ToArray());
            var attachments = xml.Elements("BinaryAttachment").ToList();
            Assert.Equal("PITCG3", (string)attachments[0].Attribute("documentId"));
            Assert.Null(attachments[0].Element("documentId"));
            Assert.Equal("4", attachments[1].Element("documentId").Value);
            Assert.Equal("PITCG3", (string)xml.Descendants("PITCGAttachment").Single().Attribute("referenceDocumentId"));
        }

        [Fact]
        public void AttachmentVisitorPrefixesOnceAndLinksEachEntryToItsOwnAttachment()
        {
            var entries = new[] { "map N/P/W/A ReturnState/ReturnDataState/WksChildCare/PITCGAttachment", "N/P/W[1]/A = a", "N/P/W[2]/A = b" };
            // Two entries share the single PITCGList attachment. It gets PITCG3, not a prefix
            // added twice, and both entries refer to it.
            var shared = Pipeline.Xml("MEF.NM", Attachments.Concat(entries).ToArray());
            Assert.Equal("PITCG3", (string)shared.Elements("BinaryAttachment").First().Attribute("documentId"));
            Assert.Equal(new[] { "PITCG3", "PITCG3" }, shared.Descendants("PITCGAttachment").Select(e => (string)e.Attribute("referenceDocumentId")));

            // With a second PITCGList at location 5, the two entries link to PITCG3 and PITCG5 in
            // turn. The PDF between them gets no documentId attribute.
            var own = Pipeline.Xml("MEF.NM", Attachments.Concat(new[] { "ETL/System/Attachment[3]/Type = PITCGList",
                "ETL/System/Attachment[3]/Description = More", "ETL/System/Attachment[3]/Location = 5" }).Concat(entries).ToArray());
            Assert.Equal(new[] { "PITCG3", null, "PITCG5" }, own.Elements("BinaryAttachment").Select(e => (string)e.Attribute("documentId")));
            Assert.Equal(new[] { "PITCG3", "PITCG5" }, own.Descendants("PITCGAttachment").Select(e => (string)e.Attribute("referenceDocumentId")));
        }
    }
}
