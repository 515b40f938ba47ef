/*
 * Plain holder of three ints linking a parameter resource, a prrep_id and a pattern, with no logic
 * beyond field-backed properties.
 */
using ReportGenetrator.Ds;

namespace ConfigRep.DataObjects
{
	public class PatternParameterResource
	{
        private int _pr_id;
        private int _prrep_id;
        private int _pat_id;
        public PatternParameterResource()
        {

        }

        public int ParameterResourceId { get { return _pr_id; } set { _pr_id = value; } }

        public int prrep_id { get { return _prrep_id; } set { _prrep_id = value; } }

        public int PatternId { get { return _pat_id; } set { _pat_id = value; } }
    }
}
