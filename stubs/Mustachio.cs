// Замена недостающей части библиотеки шаблонов Mustachio (перечисления Precedence и TokenType лежат в
// src/Mustachio/Mustachio.cs). Только Parser.Parse, который вызывает
// HtmlFileReportRenderer: шаблон -> функция, заполняющая его значениями словаря. Работу делает пакет
// Stubble.Core; блоки Mustachio {{#each x}}...{{/each}} переводятся в секции mustache {{#x}}...{{/x}}.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using Stubble.Core.Builders;

namespace Mustachio
{
    public static class Parser
    {
        private static readonly Regex Tag = new Regex(@"\{\{\s*(#each\s+(?<name>[^}\s]+)|/each)\s*\}\}");

        public static Func<IDictionary<string, object>, string> Parse(string template)
        {
            var names = new Stack<string>();
            string text = Tag.Replace(template ?? string.Empty, m =>
            {
                if (m.Groups["name"].Success)
                {
                    names.Push(m.Groups["name"].Value);
                    return "{{#" + m.Groups["name"].Value + "}}";
                }
                if (names.Count == 0)
                {
                    throw new FormatException("{{/each}} без {{#each}}");
                }
                return "{{/" + names.Pop() + "}}";
            });
            if (names.Count > 0)
            {
                throw new FormatException("{{#each " + names.Peek() + "}} не закрыт");
            }
            var renderer = new StubbleBuilder().Build();
            return model => renderer.Render(text, model);
        }
    }
}
