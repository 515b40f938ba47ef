/*
 * Holds one resource for display in a property grid: the integer id and the group array are hidden
 * from the grid, and the name is shown read-only under the required-properties category. The type
 * only stores values, with no checks on any of them.
 */
namespace ConfigRep.DataObjcts
{
    using ConfigRep.DataObjects;
    using System.ComponentModel;

    public class Resource
    {
        private int res_id_field;
        private string nameField;
        private ResourceGroup[] groupsField;

        public Resource()
        {
        }

        [Browsable(false)]
        public int res_id
        {
            get
            {
                return this.res_id_field;
            }
            set
            {
                this.res_id_field = value;
            }
        }

        [Category("Обязательные свойства")]
        [Description("Имя ресурса")]
        [DisplayName("Имя ресурса")]
        [ReadOnly(true)]
        public string Name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                this.nameField = value;
            }
        }

        /// <summary>
        /// Null until a caller assigns it; the setter keeps the array reference it is given, so
        /// later changes to that array are seen through Groups.
        /// </summary>
        [Browsable(false)]
        public ResourceGroup[] Groups
        {
            get
            {
                return this.groupsField;
            }
            set
            {
                this.groupsField = value;
            }
        }
    }
}
