/*
 * Named group with a res_id and an array of ParameterResource entries that starts empty. Name is
 * shown read-only in the property grid.
 */
namespace ConfigRep.DataObjects
{
    public class ResourceGroup
    {
        public ParameterResource[] ParameterResources =new ParameterResource[0];
        public int res_id;
        [System.ComponentModel.Category("Обязательные свойства")]
        [System.ComponentModel.DisplayName("Имя группы")]
        [System.ComponentModel.Description("Имя группы")]
        [System.ComponentModel.ReadOnly(true)]
        public string Name { get; set; }
        public  ResourceGroup() : base() { }
    }
}
