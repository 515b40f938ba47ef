/*
 * Parses launch arguments of the form key=value into a dictionary once, in the constructor, and
 * lets derived classes read them by key as strings, nullable integers or flags. A later duplicate
 * key overwrites an earlier one, and the readers return null or false when a key is absent.
 */
using System;
using System.Collections.Generic;

namespace PlatformTools
{
    /// <summary>
    /// Логика парсинга аргументов запуска
    /// </summary>
    public class BelriniaStartArgs
    {
        /// <summary>
        /// Keys are compared case-sensitively with the default comparer, and values are trimmed and
        /// may be empty.
        /// </summary>
        private readonly Dictionary<string, string> values;

        /// <summary>
        /// Инициализация парсера приложения.
        /// Параметры запуска передаются в виде [Параметр1]=[Значение1] [Параметр2]=[Значение2]...
        /// </summary>
        /// <param name="startArgs">Параметры запуска приложения</param>
        public BelriniaStartArgs(string[] startArgs)
        {
            if (startArgs == null)
            {
                throw new ArgumentNullException("startArgs");
            }

            values = new Dictionary<string, string>();

            foreach (var startArg in startArgs)
            {
                // каждый агрумент в виде Ключ=Значение
                if (!string.IsNullOrWhiteSpace(startArg))
                {
                    // Empty pieces are dropped, so "a==b" gives key a and value b, and "a=b=c"
                    // keeps only b as the value.
                    var splitedArg = startArg.Trim().Split("=".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                    var key = splitedArg[0];
                    if (!string.IsNullOrWhiteSpace(key))
                    {
                        // A bare "verbose" is stored with an empty value and still counts as
                        // present.
                        var value = (splitedArg.Length < 2) ? string.Empty : splitedArg[1].Trim();
                        if (values.ContainsKey(key))
                        {
                            // The last occurrence of a repeated key wins.
                            values[key] = value;
                        }
                        else
                        {
                            values.Add(key, value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Получения значения параметра по ключу
        /// </summary>
        /// <param name="key">Ключ доступа</param>
        /// <returns>Значения параметра, если такой имеется</returns>
        protected string this[string key]
        {
            get
            {
                string val;
                // The lookup key is trimmed, so " port " finds "port".
                if (!values.TryGetValue(key.Trim(), out val))
                {
                    return null;
                }

                return val;
            }
        }

        protected int? SafeGetInt(string key)
        {
            int intVal;
            var val = this[key];
            // "port=80" yields 80, while "port=abc" or a missing key yields null.
            if (val == null || !int.TryParse(val, out intVal))
            {
                return null;
            }

            return intVal;
        }

        protected bool SafeGetBool(string key)
        {
            var val = this[key];
            // Any present value other than "false" in any letter case is true, so a bare "debug"
            // or "debug=0" gives true and a missing key gives false.
            return val != null && val.ToUpper() != "FALSE";
        }
    }
}
