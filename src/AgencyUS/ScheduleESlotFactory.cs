using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Sollavo.Etl.Model;
using Sollavo.Etl.Processing;

namespace Sollavo.Etl.AgencyUS
{
    /// <summary>
    /// Objective: 
    ///		Customize the merge record behavior for data that comes from Mef ScheduleE Taxform Elements.
    ///	Motivation: 
    ///		ScheduleE from Agency has 2 (two) Configurations of Wkpr TaxForm XML:
    ///			a) Un-Aggregated (Each row leads with a normal SchE) [e.g. "SCH-E-1"]; and,
    ///			b) Aggregated (Row 1 is the Standard Schedule 1 E and rows 2+ are basically "statements") [e.g. "SCH-E&1"].
    ///		Note: Also, the above branching is further complicated by the "OtherExpenseDetail" element used to contain "OtherExpense"(s).
    ///	Detail:
    ///		The logic of this Slot Factory:
    ///			a) Will cache/consolidate (all) of the "TaxForm Elements" that are relevant to Schedule E;
    ///			b) Saves/partitions the available Schedule E properties into a Dictionary Dictionary (e.g. Dictionary{Form[Copy], Dictionary{Page, List{of cached Schedule E nodes}}}); and,
    ///			c) Will re-calculate each cached/consolidated Property and write the consolidated Element(s).
    /// </summary>
    [Export(typeof(ISlotFactory))]
    [ExportMetadata("SessionTargetId", "MEF.FF", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.US", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.US.1040NR", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.US.AX", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.US.1040SSPR", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.US.EXT", IsMultiple = true)]
    [ExportMetadata("SessionTargetId", "MEF.US.2350", IsMultiple = true)]
    [ExportMetadata("FactoryNameId", "Return/ReturnData/IRS1040ScheduleE/PropertyRealEstAndRoyaltyGroup/", IsMultiple = true)]
    [ExportMetadata("FactoryNameId", "Return/ReturnData/IRS1040ScheduleE/PropertyRealEstAndRoyaltyGroup/OtherExpenseDetail/", IsMultiple = true)]
    public class ScheduleESlotFactory : CustomSlotFactoryBase
    {
        /// <summary>
        /// Segment ids and element names are matched exactly against slot segment ids, so they must
        /// agree with the MeF path spelling, including the "PropertyRealEstAndRoyaltyGroup"
        /// abbreviation.
        /// </summary>
        private const string OtherExpenseDetailSegmentId = "OtherExpenseDetail";
        private const string PropertyRealEstateAndRoyaltyGroup = "PropertyRealEstAndRoyaltyGroup";
        private const string OtherExpenseDescriptionElementName = "Desc";
        private const string OtherExpenseAmountElementName = "Amt";
        private readonly IList<CachedInfo> _schEProperties = new List<CachedInfo>();
        /// <summary>
        /// Builds the slot through the parent factory but returns null so nothing is written yet;
        /// every element is held until DoPostProcessing renumbers the property groups.
        /// </summary>
        public override DataSlot CreateSlot(DataSlot destSlot, Tuple<Binding, IDataElement> data, int sequence, ISlotFactory parentFactory)
        {
            if (parentFactory == null)
            {
                throw new ArgumentNullException(nameof(parentFactory), @"The ScheduleESlotFactory requires a parent slot factory to use by default");
            }

            // The computed slot is kept so that post-processing only rewrites copy numbers on it
            // instead of resolving the path again.
            var retVal = parentFactory.CreateSlot(destSlot, data, sequence, null);

            var info = new CachedInfo
            {
                DestinationSlot = destSlot,
                Binding = data.Item1,
                Element = data.Item2,
                ComputedResult = retVal,
                Sequence = sequence
            };

            _schEProperties.Add(info);
            return null;
        }

        /// <summary>
        /// Writes the cached elements once all are seen. Property groups are numbered in order: the
        /// non-spawnable form copy 1 first, then the spawnable copies in ascending order, and
        /// within each copy pages A, B and C.
        /// </summary>
        public override void DoPostProcessing(DataSlotMappingNodeBuilder builder)
        {
            // Only an empty cache has nothing to write; pages without X-TYPE or OTHER- entries are
            // written too.
            if (_schEProperties.Count == 0)
            {
                return;
            }
            var propertyCollection = new Dictionary<string, IDictionary<char, List<CachedInfo>>>();
            var form = "";
            var formCopy = 0;
            var framework = "";
            // Only copy 1 of the aggregated form is taken; its 0STM-E1 statement rows go into the
            // same framework key.
            var nonSpawnableScheFramework = _schEProperties.Where(k => k.SourceFormIsNonSpawnableSchE && k.SourceFormCopy == 1).ToList();
            if (nonSpawnableScheFramework.Count > 0)
            {
                var dupSchE = _schEProperties.Where(k => k.SourceFormIsNonSpawnableSchEStatement && k.SourceFormCopy == 1).ToList();
                if (dupSchE.Count > 0)
                {
                    nonSpawnableScheFramework.AddRange(dupSchE);
                }
                form = nonSpawnableScheFramework[0].SourceForm;
                formCopy = nonSpawnableScheFramework[0].SourceFormCopy;
                framework = $"{form}[{formCopy}]";
                propertyCollection.Add(framework, GroupUpScheduleItems(nonSpawnableScheFramework));
            }

            // Each form copy from 1 up to the highest cached copy is checked, so a copy beyond
            // the count of typed pages, or after a gap in the copies, is written too.
            var lastFormCopy = _schEProperties.Max(k => k.SourceFormCopy);
            for (var i = 1; i <= lastFormCopy; i++)
            {
                var spawnableScheFramework = _schEProperties.Where(k => k.SourceFormIsSpawnableSchE && k.SourceFormCopy == i).ToList();
                if (spawnableScheFramework.Count > 0)
                {
                    var dupSchE = _schEProperties.Where(k => k.SourceFormIsDupSchEStatement && k.SourceFormCopy == i).ToList();
                    if (dupSchE.Count > 0)
                    {
                        spawnableScheFramework.AddRange(dupSchE);
                    }
                    form = spawnableScheFramework[0].SourceForm;
                    formCopy = spawnableScheFramework[0].SourceFormCopy;
                    framework = $"{form}[{formCopy}]";
                    // Dictionary.Add throws if two copies give the same "form[copy]" key.
                    propertyCollection.Add(framework, GroupUpScheduleItems(spawnableScheFramework));
                }
            }

            var resultIndex = 0;
            foreach (var groupOfPropertiesPageParsePair in propertyCollection)
            {
                foreach (var propertyGroup in groupOfPropertiesPageParsePair.Value)
                {
                    var actualPropertyList = propertyGroup.Value;
                    // Every page of every copy takes the next property number, even when the page
                    // list is empty, so numbering always advances by three per form copy.
                    resultIndex = resultIndex + 1;
                    foreach (var schENode in actualPropertyList)
                    {
                        DataSlot retVal;
                        // Other-expense Desc and Amt also need the entry copy set on the
                        // OtherExpenseDetail segment so that each expense line stays separate
                        // within its property.
                        if (schENode.DestinationSlot.LastSegment.Id.Equals(OtherExpenseAmountElementName) ||
                            schENode.DestinationSlot.LastSegment.Id.Equals(OtherExpenseDescriptionElementName))
                        {
                            retVal = GetNewSchEResultSlot(schENode.ComputedResult, resultIndex, schENode.SourceEntryCopy);
                        } else
                        {
                            retVal = GetNewResultSlot(schENode.ComputedResult, resultIndex);
                        }
                        builder.Add(new DataElement(retVal, schENode.Element.Value, schENode.Element, schENode.Element.Order));
                    }
                }
            }
            // Clearing lets the same factory instance be reused for the next return without
            // carrying properties over.
            _schEProperties.Clear();
        }

        /// <summary>
        /// Only description entries are compared, since only descriptions can repeat; a match on
        /// value stops the same statement text being added twice.
        /// </summary>
        private bool IsInList(string value, List<CachedInfo> list)
        {
            return list.Where(
                    itm => itm.IsDescription || itm.IsSchEDescription) // Only Descriptions can be duplicated
                .Any(itm => itm.Element.Value.Equals(value));
        }

        /// <summary>
        /// Adds the description at most once, and only when the page already holds an amount entry
        /// with the same entry copy.
        /// </summary>
        private void AddDescriptionItemToPropertyList(CachedInfo descriptionItem, List<CachedInfo> list)
        {
            foreach (var item in list)
            {
                if (item.IsAmountItemEntry &&
                    item.SourceEntryCopy == descriptionItem.SourceEntryCopy &&
                    !IsInList((string) descriptionItem.Element.Value, list))
                {
                    list.Add(descriptionItem);
                    return;
                }
            }
        }
        /// <summary>
        /// Sorts nodes into pages by the final letter of the element's last segment; a node whose
        /// id ends in none of A, B or C is left out.
        /// </summary>
        private IDictionary<char, List<CachedInfo>> GroupUpScheduleItems(IEnumerable<CachedInfo> scheduleNodes)
        {
            var pageAProperties = new List<CachedInfo>();
            var pageBProperties = new List<CachedInfo>();
            var pageCProperties = new List<CachedInfo>();

            foreach (var node in scheduleNodes)
            {
                if (node.Element.Slot.LastSegment.Id.EndsWith("A"))
                {
                    pageAProperties.Add(node);
                }
                if (node.Element.Slot.LastSegment.Id.EndsWith("B"))
                {
                    pageBProperties.Add(node);
                }
                if (node.Element.Slot.LastSegment.Id.EndsWith("C"))
                {
                    pageCProperties.Add(node);
                }
            }

            // Statement descriptions carry no page letter, so each one is offered to all three
            // pages and kept on the pages whose amounts share its entry copy.
            var statementItems = scheduleNodes.Where(i => i.SourceFormIsStatement && i.IsDescription).ToList();
            foreach (var item in statementItems)
            {
                AddDescriptionItemToPropertyList(item, pageAProperties);
                AddDescriptionItemToPropertyList(item, pageBProperties);
                AddDescriptionItemToPropertyList(item, pageCProperties);
            }

            return new Dictionary<char, List<CachedInfo>>
            {
                {'A', pageAProperties},
                {'B', pageBProperties},
                {'C', pageCProperties},
            };
        }

        private DataSlot GetNewSchEResultSlot(DataSlot slot, int property, int sourceEntryCopy)
        {
            var retVal = GetNewResultSlot(slot, property);
            return ReplaceCopyOnSegment(retVal, OtherExpenseDetailSegmentId, sourceEntryCopy);
        }

        /// <summary>
        /// The property number replaces the copy on the property group segment.
        /// </summary>
        private DataSlot GetNewResultSlot(DataSlot slot, int property)
        {
            return ReplaceCopyOnSegment(slot, PropertyRealEstateAndRoyaltyGroup, property);
        }

        private class CachedInfo
        {
            public DataSlot DestinationSlot { get; set; }
            public Binding Binding { get; set; }
            public IDataElement Element { get; set; }
            public int Sequence { get; set; }

            public DataSlot ComputedResult { get; set; }

            public bool IsPageOne => SourceForm == "0STM-E1";

            public bool SourceFormIsStatement => SourceForm == "0STM-E1" || SourceForm == "0STM-E2";

            /// <summary>
            /// Specifies/identifies the SchE statement framework (used with non-spawnable parent).
            /// </summary>
            public bool SourceFormIsNonSpawnableSchEStatement => SourceForm == "0STM-E1";

            /// <summary>
            /// Specifies/identifies the SchE subordinate (dup)lication statement framework (used with spawnable parent).
            /// </summary>
            public bool SourceFormIsDupSchEStatement => SourceForm == "0STM-E2";

            /// <summary>
            /// Specifies/identifies non-spawnable SchE framework.
            /// </summary>
            public bool SourceFormIsNonSpawnableSchE => SourceForm == "SCH-E&1";

            /// <summary>
            /// Specifies/identifies spawnable SchE framework.
            /// </summary>
            public bool SourceFormIsSpawnableSchE => SourceForm == "SCH-E-1";

            /// <summary>
            /// Source slot segments are read by position: index 2 is the form and index 3 the
            /// entry, so the slot needs at least four segments.
            /// </summary>
            public string SourceForm
            {
                get
                {
                    ExtractData();
                    return _sourceSegments[2].Id;
                }
            }

            public int SourceFormCopy
            {
                get
                {
                    ExtractData();
                    return _sourceSegments[2].Copy;
                }
            }

            public int SourceEntryCopy
            {
                get
                {
                    ExtractData();
                    return _sourceSegments[3].Copy;
                }
            }

            public string SourceEntry
            {
                get
                {
                    ExtractData();
                    return _sourceSegments[3].Id;
                }
            }

            public bool IsDescription
            {
                get
                {
                    ExtractData();
                    return SourceEntry == "TYPE";
                }
            }

            public bool IsAmountItemEntry
            {
                get
                {
                    ExtractData();
                    return SourceEntry.StartsWith("AMOUNT-") && (
                               SourceEntry.EndsWith("A") ||
                               SourceEntry.EndsWith("B") ||
                               SourceEntry.EndsWith("C"));
                }
            }

            public bool IsSchEDescription
            {
               get
               {
                   ExtractData();
                   return SourceEntry.StartsWith("X-19") && (
                              SourceEntry.EndsWith("A") ||
                              SourceEntry.EndsWith("B") ||
                              SourceEntry.EndsWith("C"));
               }
           }

            private bool _dataExtracted;
            private DataSlotSegment[] _sourceSegments;
            /// <summary>
            /// Caches the segment array on first use; Element is not expected to change afterwards.
            /// </summary>
            private void ExtractData()
            {
                if (_dataExtracted)
                {
                    return;
                }

                _sourceSegments = Element.Slot.Segments.ToArray();

                _dataExtracted = true;
            }
        }
    }
}
