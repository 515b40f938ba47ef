namespace ReportGenetrator
{
    // Формула
    public class ReportFormula
    {
        /// <summary>
        /// Fields are filled from outside; Result stays null until set, and a renderer calling
        /// ToString on it throws for a null result.
        /// </summary>
        public int id_form;
        public int pat_id;
        public string Name_id;
        public string Formula;
        public int Order;
        /// <summary>
        /// Holds the computed value; double and float results are printed with fixed precision by
        /// the HTML renderer.
        /// </summary>
        public object Result;
        public bool Calculated;
        /// <summary>
        /// Starts as an empty array so code iterating values needs no null check.
        /// </summary>
        public ReportFormulaValue[] ReportFormulaValues = new ReportFormulaValue[] { };
        public ReportFormula() { }

    }

    // Формула стандартная
    public class ReportFormulaValue
    {
        // Идентификатор значения формулы.
        public int value_id;
        // Имя формулы.
        public string Name;
        // Тип значения формулы из библиотеки.
        public int type;
        // Тип данных для значения формулы . - это например id_var из таблицы Device для external.
        public int type_data;
        // Уровень данных значения формулы.
        public int LevelData;
        // Id формулы.
        public int formula_id;
        // В общем случае здесь подразумевается id_data из таблицы DataExternal из parameters_db.db3 Однако в некоторых случаях другое.
        public int data_id;
        // Свойство дополнительное
        public int AdditionProp;
        // Свойство дополнительное 2
        public int AdditionProp2;
        // Фейковый столбец показывает что это контейнер для переменных и не отображается.
        public ReportColumn fakeColumn;

        public ReportFormulaValue() { }



    }
}
