/*
 * Abstract base that gives Parameter and ParameterFormulValue a shared ParamResId, a plain integer
 * hidden from the property grid.
 */
using ReportGenetrator.Ds;
namespace ConfigRep.DataObjects
{
    using System.ComponentModel;

    public abstract class ParamResRelation
    {
        private int paramResIdField;

        protected ParamResRelation()
        {
        }

        [Browsable(false)]
        public virtual int ParamResId
        {
            get
            {
                return this.paramResIdField;
            }
            set
            {
                this.paramResIdField = value;
            }
        }
    }
}
