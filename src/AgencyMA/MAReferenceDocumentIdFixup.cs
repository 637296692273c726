/*
 * Two visitors, exported through System.ComponentModel.Composition with metadata that names the
 * visitor factories and node paths they serve, rewrite return trees before output.
 * MAReferenceDocumentIdFixup gathers entries from Schedules DI, HC and OJC and stamps each with a
 * referenceDocumentId attribute, numbered in one running sequence across all four lookups.
 * MASchemaLocationAttributeFixupVisitor picks the first form type found from a fixed list. It
 * builds an xsi:schemaLocation value from that form's default namespace and source path, and
 * attaches it as an attribute node under the form's Root. Neither visitor keeps state between
 * calls, so each Visit works only from the node passed in and the static lookup paths.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Sollavo.Etl.Model;
using Sollavo.Etl.Taxes.Efiling.MeF.Model;
using Sollavo.Etl.Taxes.Efiling.MeF.Schema;

namespace Sollavo.Etl.AgencyMA
{
    /// <summary>
    /// This class walks the return and makes sure the all the dependent forms have a valid referenceDocumentId.
    /// </summary>
    [Export(typeof (IValueNodeVisitor<MefValueNode>))]
    [ExportMetadata("VisitorFactoryName", "MEF.MA", IsMultiple = true)]
    [ExportMetadata("VisitorFactoryName", "MEF.MA.NONRES", IsMultiple = true)]
    [ExportMetadata("NodeLookupXPath", "ReturnState/ReturnDataState/SchDI", IsMultiple = true)]
    [ExportMetadata("NodeLookupXPath", "ReturnState/ReturnDataState/SchHC", IsMultiple = true)]
    [ExportMetadata("NodeLookupXPath", "ReturnState/ReturnDataState/SchOJC", IsMultiple = true)]
    public class MAReferenceDocumentIdFixup : IValueNodeVisitor<MefValueNode>
    {
        /// <summary>
        /// Name of the attribute child that is created or overwritten on every collected entry.
        /// </summary>
        private const string
            RefDocIdAttrName = "referenceDocumentId";

        private static readonly DataSlot
            LookupSchDIDependents = DataSlot.Parse("ReturnState/ReturnDataState/SchDI/Dependent");

        /// <summary>
        /// Taxpayer and spouse insurance rows are looked up separately, so both feed the same
        /// numbering sequence.
        /// </summary>
        private static readonly DataSlot
            LookupSchHCTpDependents = DataSlot.Parse("ReturnState/ReturnDataState/SchHC/YourHI/Insurance");

        private static readonly DataSlot
            LookupSchHCSpDependents = DataSlot.Parse("ReturnState/ReturnDataState/SchHC/SpouseHI/Insurance");

        private static readonly DataSlot
            LookupSchOJCDependents = DataSlot.Parse("ReturnState/ReturnDataState/SchOJC/Jurisdictions");

        #region Implementation of IValueNodeVisitor<MefValueNode>

        public string Name
        {
            get { return "MAReferenceDocumentIdFixup"; }
        }

        /// <summary>
        /// Resolves the four lookups from the given node, concatenates the results and numbers them
        /// in that order. With 2 DI dependents, 1 taxpayer insurance row, 0 spouse rows and 3
        /// jurisdictions, the ids run MARDID1–MARDID2, MARDID3, then MARDID4–MARDID6.
        /// </summary>
        public void Visit(MefValueNode node)
        {
            var diStructs = ValueNodeResolver.Resolve<MefValueNode>(node, LookupSchDIDependents);
            var hctpStructs = ValueNodeResolver.Resolve<MefValueNode>(node, LookupSchHCTpDependents);
            var hcspStructs = ValueNodeResolver.Resolve<MefValueNode>(node, LookupSchHCSpDependents);
            var ojcStructs = ValueNodeResolver.Resolve<MefValueNode>(node, LookupSchOJCDependents);

            // The order of these AddRange calls fixes the numbering, so changing it renumbers
            // every id after the first moved group.
            var entries = new List<MefValueNode>();
            entries.AddRange(diStructs);
            entries.AddRange(hctpStructs);
            entries.AddRange(hcspStructs);
            entries.AddRange(ojcStructs);

            // The counter is incremented before use, so the first id is MARDID1, not MARDID0.
            int i = 0;

            foreach (var current in entries)
            {
                i += 1;
                // The attribute borrows its namespace, full name, qualification and position from
                // the entry's root NodeInfo, so it is written in the same namespace context as the
                // document root.
                var refAttr = new AttributeInfo
                {
                    Name = RefDocIdAttrName,
                    FixedValue = "MARDID" + i.ToString(),
                    Namespace = current.NodeInfo.Root.Namespace,
                    DefaultValue = string.Empty,
                    FullName = current.NodeInfo.Root.FullName,
                    IsQualified = current.NodeInfo.Root.IsQualified,
                    Root = current.NodeInfo.Root,
                    LineNumber = current.NodeInfo.Root.LineNumber,
                    LinePosition = current.NodeInfo.Root.LinePosition
                };

                // insertRepeatingNodeIfNotFound makes the attribute if it is missing; an existing referenceDocumentId
                // is overwritten, so running the visitor again gives the same numbering.
                var child = (MefValueNode) current.GetChild(DataSlotSegment.Parse(RefDocIdAttrName), insertRepeatingNodeIfNotFound: true);
                // Replacing NodeInfo, setting IsAttribute and then Value turns a plain child node
                // into an attribute carrying the generated id.
                child.NodeInfo = refAttr;
                child.IsAttribute = true;
                child.Value = refAttr.FixedValue;
            }
        }

        #endregion
    }

    // Visitor for many MA form types that writes an xsi:schemaLocation attribute pointing at the
    // schema location derived from the form's source path.
    [Export(typeof (IValueNodeVisitor<MefValueNode>))]
    [ExportMetadata("VisitorFactoryName", "MEF.MA", IsMultiple = true)]
    [ExportMetadata("VisitorFactoryName", "MEF.MA.NONRES", IsMultiple = true)]
    [ExportMetadata("VisitorFactoryName", "MEF.MA.EXT", IsMultiple = true)]
    [ExportMetadata("VisitorFactoryName", "MEF.MAC", IsMultiple = true)]
    [ExportMetadata("VisitorFactoryName", "MEF.MAC.EXT", IsMultiple = true)]
    [ExportMetadata("VisitorFactoryName", "MEF.MAP", IsMultiple = true)]
    [ExportMetadata("VisitorFactoryName", "MEF.MAP.EXT", IsMultiple = true)]
    [ExportMetadata("VisitorFactoryName", "MEF.MAS", IsMultiple = true)]
    [ExportMetadata("VisitorFactoryName", "MEF.MAS.EXT", IsMultiple = true)]
    [ExportMetadata("VisitorFactoryName", "MEF.MAF", IsMultiple = true)]
    [ExportMetadata("VisitorFactoryName", "MEF.MAF.EXT", IsMultiple = true)]
    [ExportMetadata("NodeLookupXPath", "ReturnState/ReturnDataState/MADORForm1", IsMultiple = true)]
    [ExportMetadata("NodeLookupXPath", "ReturnState/ReturnDataState/MADORForm1NRPY",IsMultiple = true)]
    [ExportMetadata("NodeLookupXPath", "ReturnState/ReturnDataState/MADORFormM-4868",IsMultiple = true)]
    [ExportMetadata("NodeLookupXPath", "Return/ReturnData/MADORForm355", IsMultiple = true)]
    [ExportMetadata("NodeLookupXPath", "Return/ReturnData/MADORForm355S", IsMultiple = true)]
    [ExportMetadata("NodeLookupXPath", "Return/ReturnData/MADORForm3", IsMultiple = true)]
    [ExportMetadata("NodeLookupXPath", "Return/ReturnData/MADORFormM-8736", IsMultiple = true)]
    [ExportMetadata("NodeLookupXPath", "Return/ReturnData/MADOR355Form-7004",IsMultiple = true)]
    [ExportMetadata("NodeLookupXPath", "Return/ReturnData/MADORForm2", IsMultiple = true)]
    public class MASchemaLocationAttributeFixupVisitor : IValueNodeVisitor<MefValueNode>
    {
        // One lookup per form type, and each matches a NodeLookupXPath entry in the export
        // metadata above.
        private static readonly DataSlot
            Form1Lookup = DataSlot.Parse("ReturnState/ReturnDataState/MADORForm1");
        private static readonly DataSlot
            Form1NRPYLookup = DataSlot.Parse("ReturnState/ReturnDataState/MADORForm1NRPY");
        private static readonly DataSlot
            FormM4868Lookup = DataSlot.Parse("ReturnState/ReturnDataState/MADORFormM-4868");
        private static readonly DataSlot
            Form355Lookup = DataSlot.Parse("Return/ReturnData/MADORForm355");
        private static readonly DataSlot
            Form355SLookup = DataSlot.Parse("Return/ReturnData/MADORForm355S");
        private static readonly DataSlot
            Form3Lookup = DataSlot.Parse("Return/ReturnData/MADORForm3");
        private static readonly DataSlot
            FormM_8736Lookup = DataSlot.Parse("Return/ReturnData/MADORFormM-8736");
        private static readonly DataSlot
            Form355_7004Lookup = DataSlot.Parse("Return/ReturnData/MADOR355Form-7004");
        private static readonly DataSlot
            Form2Lookup = DataSlot.Parse("Return/ReturnData/MADORForm2");

        #region Implementation of IValueNodeVisitor<MefValueNode>

        public string Name
        {
            get { return "MASchemaLocationAttributeFixupVisitor"; }
        }

        // Adds the schemaLocation attribute for the first form found. Only one form type and only
        // the first node of that type are used per visit.
        public void Visit(MefValueNode node)
        {
            // The list order is the priority order: the first lookup that resolves any node wins.
            List<DataSlot> formLookups = new List<DataSlot>
                                         {
                                             Form1Lookup, Form1NRPYLookup, FormM4868Lookup,
                                             Form355Lookup, Form355SLookup, Form3Lookup, FormM_8736Lookup,
                                             Form355_7004Lookup,Form2Lookup
                                         };

            IEnumerable<MefValueNode> taxForms = null;

            // Stops at the first non-empty result, so later form types are never resolved. If
            // Form1 is present, Form1NRPY is not checked.
            foreach (var formLookup in formLookups)
            {
                taxForms = ValueNodeResolver.Resolve<MefValueNode>(node, formLookup);

                if (taxForms.Any())
                {
                    break;
                }
            }

            if (taxForms == null)
            {
                return;
            }    

            // When no listed form exists under the node, the tree is left unchanged.
            if (taxForms.Any() == false)
            {
                return;
            }

            // Source paths starting with either package prefix are rewritten to start with
            // goodPath instead; other paths are kept as they are.
            const string
                correctPathFromBusiness = @"zip://mabusiness.mefsf/",
                correctPathFromIndividual = @"zip://ma1040.mefsf/",
                goodPath = @"http://www.dor.state.ma.us/efile/mador/";

            var firstTaxForm = taxForms.First();

            var taxFormLocationPath = firstTaxForm.NodeInfo.SourceUri;

            // For a SourceUri of correctPathFromIndividual followed by Form1.xsd, the result is
            // goodPath followed by Form1.xsd. An empty SourceUri skips the rewrite.
            if (taxFormLocationPath.Length > 0)
            {
                if (taxFormLocationPath.StartsWith(correctPathFromBusiness))
                {
                    taxFormLocationPath = taxFormLocationPath.Replace(correctPathFromBusiness, goodPath);
                }
                else if (taxFormLocationPath.StartsWith(correctPathFromIndividual))
                {
                    taxFormLocationPath = taxFormLocationPath.Replace(correctPathFromIndividual, goodPath);
                }
            }

            // The value follows the XML Schema schemaLocation pair format: namespace URI, one
            // space, then the location.
            var schemaLocation = firstTaxForm.NodeInfo.Root.DefaultNamespace.Namespace + " " + taxFormLocationPath;

            // Replace removes every occurrence of the text Data across the whole pair, in the
            // namespace part as well as the path part.
            if (schemaLocation.Contains("Data"))
            {
                schemaLocation = schemaLocation.Replace("Data", "");
            }

            // Declaring the XMLSchema-instance namespace with prefix xsi on the root lets the
            // qualified schemaLocation attribute be written with that prefix.
            var xsin = new NamespaceInfo("http://www.w3.org/2001/XMLSchema-instance", false) { Prefix = "xsi" };

            firstTaxForm.NodeInfo.Root.Add(xsin);

            // Unlike the reference id attribute, this one is marked qualified and uses the
            // XMLSchema-instance namespace rather than the root's own namespace.
            var schemaLocationAttribute = new AttributeInfo
            {
                Root = firstTaxForm.NodeInfo.Root,
                FullName = "http://www.w3.org/2001/XMLSchema-instance:schemaLocation",
                FixedValue = schemaLocation,
                Namespace = "http://www.w3.org/2001/XMLSchema-instance",
                IsQualified = true
            };

            // The attribute node is created on the return's root with insertRepeatingNodeIfNotFound, so a second
            // visit reuses the same child and overwrites its value.
            var child =
                (MefValueNode)
                    firstTaxForm.Root.GetChild(new DataSlotSegment("schemaLocation", 1),
                        insertRepeatingNodeIfNotFound: true);

            // As in the other visitor, swapping in the attribute NodeInfo and setting Value and
            // IsAttribute turns the retrieved child into the schemaLocation attribute.
            child.NodeInfo = schemaLocationAttribute;
            child.Value = schemaLocation;
            child.IsAttribute = true;
        }

        #endregion
    }
}
