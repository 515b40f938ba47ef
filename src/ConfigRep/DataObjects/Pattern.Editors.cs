using System;
using System.Collections.Generic;

namespace ConfigRep.DataObjects
{
    public partial class Pattern
    {
        private sealed partial class PropertyHintAttribute
        {
            public void SetHint(string text) { DescriptionValue = text; }
        }

        private sealed partial class PropertyLabelAttribute
        {
            public void SetLabel(string text) { DisplayNameValue = text; }
        }

        public partial class FilterPropery
        {
            internal sealed partial class FilterCallbackHolder
            {
                /// <summary>
                /// Делит текст фильтра на условия "(vp.data = N And ...)"; операторы likeWord и isWord
                /// приводятся к верхнему регистру, как их пишет RebuildFilters.
                /// </summary>
                public string[] Apply(string filters, string likeWord, string isWord)
                {
                    var clauses = new List<string>();
                    foreach (string clause in filters.Split(new[] { ") OR (" }, StringSplitOptions.RemoveEmptyEntries))
                    {
                        string c = clause.Trim();
                        if (!c.StartsWith("("))
                            c = "(" + c;
                        if (!c.EndsWith(")"))
                            c += ")";
                        clauses.Add(c.Replace(" " + likeWord.ToLower() + " ", " " + likeWord.ToUpper() + " ")
                            .Replace(" " + isWord + " ", " " + isWord.ToUpper() + " "));
                    }
                    return clauses.ToArray();
                }

                /// <summary>
                /// Код свойства условия: текст после "vp.data = " (из prefix) до " And", поиск с позиции start;
                /// Marker - позиция кода. Нет кода - null. type - тип значения свойства (не проверяется).
                /// </summary>
                public string Apply(int start, string clause, string prefix, string type)
                {
                    string key = prefix.Substring(prefix.IndexOf("vp."));
                    int i = clause.IndexOf(key, start, StringComparison.Ordinal);
                    if (i < 0)
                        return null;
                    Marker = i + key.Length;
                    int j = clause.IndexOf(" And", Marker, StringComparison.Ordinal);
                    return j < 0 ? null : clause.Substring(Marker, j - Marker);
                }
            }
        }
    }
}
