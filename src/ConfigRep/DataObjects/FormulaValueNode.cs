namespace ConfigRep.DataObjects
{
    /// <summary>
    /// Узел значения формулы с ключом сортировки (fmEditorRep.ReorderPatternNodes).
    /// </summary>
    public class FormulaValueNode
    {
        public string SortName;
    }
}
