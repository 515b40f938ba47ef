// Замена библиотеки ELW.Library.Math (разбор и вычисление формул), которой нет ни в одном доступном
// реестре. Только то, что вызывают отчеты (ReportGenerator, редактор шаблонов ConfigRep): разбор формулы
// с выделением имен переменных, "компиляция" и вычисление со значениями переменных. Работу делает
// пакет DynamicExpresso.Core; операции - как в C#, кроме '^', который здесь степень.
using System;
using System.Collections;
using System.Linq;
using System.Text.RegularExpressions;
using DynamicExpresso;

namespace ELW.Library
{
}

namespace ELW.Library.Math
{
    /// <summary>
    /// Набор операций, доступных формулам (здесь - операции и функции System.Math).
    /// </summary>
    public class OperationsRegistry
    {
        internal Interpreter NewInterpreter()
        {
            var interpreter = new Interpreter(InterpreterOptions.Default);
            interpreter.Reference(typeof(System.Math), "Math");
            return interpreter;
        }

        /// <summary>
        /// a^b - степень: Pow(a,b). Основание - число, имя или выражение в скобках.
        /// </summary>
        internal static string ToCSharp(string text)
        {
            string operand = @"(\((?>[^()]+|\((?<d>)|\)(?<-d>))*\)|[\w.]+)";
            string prev;
            do
            {
                prev = text;
                text = Regex.Replace(text, operand + @"\s*\^\s*" + operand, "Math.Pow($1, $2)");
            }
            while (prev != text);
            return text;
        }
    }

    /// <summary>
    /// Список значений переменных для вычисления.
    /// </summary>
    public class ArrayListType : ArrayList
    {
        public readonly Type ItemType;

        public ArrayListType(Type itemType)
        {
            ItemType = itemType;
        }

        public override int Add(object value)
        {
            if (value != null && !ItemType.IsInstanceOfType(value))
            {
                throw new ArgumentException(ItemType.Name);
            }
            return base.Add(value);
        }
    }

    namespace Expressions
    {
        /// <summary>
        /// Разобранная формула.
        /// </summary>
        public class PreparedExpression
        {
            internal readonly string Text;
            private readonly string[] _names;

            internal PreparedExpression(string text, string[] names)
            {
                Text = text;
                _names = names;
            }

            /// <summary>
            /// Имена переменных формулы в порядке появления.
            /// </summary>
            public string[] GetValuesName()
            {
                return (string[])_names.Clone();
            }
        }

        /// <summary>
        /// Формула, готовая к вычислению.
        /// </summary>
        public class CompiledExpression
        {
            internal readonly PreparedExpression Prepared;

            internal CompiledExpression(PreparedExpression prepared)
            {
                Prepared = prepared;
            }
        }
    }

    namespace Tools
    {
        public class Parser
        {
            private readonly OperationsRegistry _registry;

            public Parser(OperationsRegistry registry)
            {
                _registry = registry;
            }

            /// <summary>
            /// Разбирает формулу; ошибка синтаксиса - исключение.
            /// </summary>
            public Expressions.PreparedExpression Parse(string text)
            {
                string code = OperationsRegistry.ToCSharp(text ?? string.Empty);
                var identifiers = _registry.NewInterpreter().DetectIdentifiers(code);
                return new Expressions.PreparedExpression(code, identifiers.UnknownIdentifiers.ToArray());
            }
        }

        public class Compiler
        {
            private readonly OperationsRegistry _registry;

            public Compiler(OperationsRegistry registry)
            {
                _registry = registry;
            }

            public Expressions.CompiledExpression Compile(Expressions.PreparedExpression prepared)
            {
                return new Expressions.CompiledExpression(prepared);
            }
        }

        public class Calculator
        {
            private readonly OperationsRegistry _registry;

            public Calculator(OperationsRegistry registry)
            {
                _registry = registry;
            }

            /// <summary>
            /// Значение формулы; переменная без значения - исключение.
            /// </summary>
            public double Calculate(Expressions.CompiledExpression compiled, ArrayListType variables)
            {
                var parameters = new System.Collections.Generic.List<Parameter>();
                foreach (VariableValue v in variables)
                {
                    if (parameters.All(p => p.Name != v.VariableName))
                        parameters.Add(new Parameter(v.VariableName, typeof(double), v.Value));
                }
                var interpreter = _registry.NewInterpreter();
                var lambda = interpreter.Parse(compiled.Prepared.Text, parameters.ToArray());
                return Convert.ToDouble(lambda.Invoke(parameters.Select(p => p.Value).ToArray()));
            }
        }

        /// <summary>
        /// Значение переменной формулы.
        /// </summary>
        public class VariableValue
        {
            public readonly double Value;
            public readonly string VariableName;

            public VariableValue(double value, string variableName)
            {
                Value = value;
                VariableName = variableName;
            }
        }
    }
}
