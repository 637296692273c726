namespace Sollavo.Etl.Taxes.Efiling.MeF.Schema
{
    public class ElementInfo : SchemaInfoBase
    {
        public ElementInfo()
        {
            MinOccurs = 1;
        }

        public int MinOccurs { get; set; }

        /// <summary>
        /// The choice the element is a case of; null outside a choice.
        /// </summary>
        public ChoiceInfo ChoiceInfo { get; set; }

        public bool IsChoiceElement
        {
            get { return ChoiceInfo != null; }
        }
    }
}
