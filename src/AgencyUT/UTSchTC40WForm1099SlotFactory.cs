/*
 * Holds back 1099 and W2 slots during mapping, then renumbers their copy so each source copy spans
 * four target copies, one per element group. CreateSlot stores matching slots in a list and
 * returns null for them. DoPostProcessing must run afterwards to sort, renumber and add them to
 * the builder.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Sollavo.Etl.Processing;

namespace Sollavo.Etl.AgencyUT
{
  [Export(typeof(ISlotFactory))]
  [ExportMetadata("SessionTargetId", "MEF.UT", IsMultiple = true)]
  [ExportMetadata("FactoryNameId", "ReturnState/ReturnDataState/SchTC40W/Withholding", IsMultiple = true)]
  public class UTSchTC40WForm1099SlotFactory: CustomSlotFactoryBase
  {
    /// <summary>
    /// Each entry holds the element group, the source element, the slot from the parent factory,
    /// and the source copy.
    /// </summary>
    readonly List<Tuple<int, IDataElement, DataSlot, int>> _form1099orW2Nodes = new List<Tuple<int, IDataElement, DataSlot, int>>();

    // 1099 and W2 individual nodes
    public override DataSlot CreateSlot(DataSlot destSlot, Tuple<Binding, IDataElement> data, int sequence, ISlotFactory parentFactory = null)
    {
      var slot = parentFactory.CreateSlot(destSlot, data, sequence);

      // The copy of the third path segment is stored as the source copy.
      var segment = data.Item2.Slot.Segments.ToArray()[2];

      if (destSlot.Id.Contains("Form1099") || destSlot.Id.Contains("FormW2"))
      {
        _form1099orW2Nodes.Add(new Tuple<int, IDataElement, DataSlot, int>(data.Item2.Slot.LastSegment.OriginalElementGroup, data.Item2, slot, segment.Copy));
        // Returning null keeps the slot out of normal output until post-processing.
        return null;
      }

      return slot;
    }

    public override void DoPostProcessing(DataSlotMappingNodeBuilder builder)
    {
      // order by copy, then by element group
      var results = from t in _form1099orW2Nodes
                    orderby t.Item4 ascending, t.Item1 ascending
                    select t;

      foreach (var t in results)
      {
        // Four groups per copy. Example: element group 3 on copy 2 gives the new copy 4*(2-1)+3 = 7.
        var group = t.Item1;

        var copy = 4 * (t.Item4 - 1) + group;

        // form1099
        var newSlot = ReplaceCopyOnSegment(t.Item3, "Form1099", copy);
        // Both names are tried because an entry may hold either form.
        newSlot = ReplaceCopyOnSegment(newSlot, "FormW2", copy);

        builder.Add(new DataElement(newSlot, t.Item2.Value, t.Item2, t.Item2.Order));
      }

      // Clearing the list lets the next run start empty, so entries are not added twice.
      _form1099orW2Nodes.Clear();
    }
  }
}
