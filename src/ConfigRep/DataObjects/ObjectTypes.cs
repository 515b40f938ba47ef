/*
 * Holds a selection of object type ids together with an id-to-name map used only for display.
 * SelectedTypes is serialized and AllObjects is not, so names have to be filled in again after
 * loading. ToString shows "все" (all) for an empty selection, or else the comma-joined names of
 * the selected ids that the map knows.
 */
namespace ConfigRep.DataObjects
{
    using System.Collections.Generic;
    using System.Xml.Serialization;

    public class ObjectTypes
    {
        [XmlIgnore]
        public Dictionary<int, string> AllObjects = new Dictionary<int, string>();
        public List<int> SelectedTypes = new List<int>();

        public override string ToString()
        {
            if (this.SelectedTypes.Count == 0)
            {
                return "все";
            }
            List<string> list = new List<string>();
            foreach (int num in this.SelectedTypes)
            {
                // Ids absent from AllObjects are skipped silently, so a selection of {1,5} where
                // only 1 is known shows a single name.
                if (this.AllObjects.ContainsKey(num))
                {
                    list.Add(this.AllObjects[num]);
                }
            }
            return string.Join(",", list.ToArray());
        }
    }
}
