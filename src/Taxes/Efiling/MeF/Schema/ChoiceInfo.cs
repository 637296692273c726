namespace Sollavo.Etl.Taxes.Efiling.MeF.Schema
{
    /// <summary>
    /// A choice of the schema; MinOccurs 0 lets the whole choice be absent.
    /// </summary>
    public class ChoiceInfo
    {
        public ChoiceInfo(int id, int minOccurs)
        {
            Id = id;
            MinOccurs = minOccurs;
        }

        public int Id { get; private set; }

        public int MinOccurs { get; private set; }
    }
}
