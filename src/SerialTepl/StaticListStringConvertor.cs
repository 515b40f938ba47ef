/*
 * Fixed-list variant of SimpleListStringConvertor<T>: the constructor stores the exclusive flag
 * and the values array, and the sealed overrides hand them to the base class unchanged.
 */
using System.Collections.Generic;

namespace SerialTepl
{
    public class StaticListStringConvertor<T> : SimpleListStringConvertor<T>
    {
        #region constructor

        public StaticListStringConvertor(bool exclusive, params T[] values)
        {
            this.exclusive = exclusive;
            this.values = values;
        }

        #endregion

        #region overriden properties

        protected sealed override bool Exclusive => exclusive;

        protected sealed override IEnumerable<T> Values => values;

        #endregion

        #region private fields

        private readonly bool exclusive;
        private readonly T[] values;

        #endregion
    }
}
