/*
 * Pairs a type id with a name, and ToString returns the name so combo boxes show it.
 */
namespace ConfigRep.DataObjects
{
    public class PlaceTypeComboBoxItem
    {
        public int TypeId;
        public string Name;
        
        public PlaceTypeComboBoxItem() { }
        public override string ToString()
        {
            return this.Name;
        }
    }
}
