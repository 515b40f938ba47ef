/*
 * Loads extra assemblies that the runtime cannot find by itself, by hooking one application
 * domain's AssemblyResolve event and mapping registered names to files under that domain's base
 * directory. Activate must run first: it fixes the folder and subscribes the handler, and any
 * later call returns false and keeps the first setting. AddAssembly fills a name-to-paths table
 * that the handler reads under the same lock. On each request the handler picks a matching entry,
 * builds an x86 or x64 path for the current process, loads that file and logs the outcome.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Linq;
using Logging;

namespace DeviceWork
{
    public static class NativeAssemlyResolver
    {
        private static string _activePath;
        private static AppDomain _activeDomain;

        /// <summary>
        /// Keyed by the simple assembly name given to AddAssembly; also used as the lock for every
        /// change to the table and to the activation fields.
        /// </summary>
        private static readonly Dictionary<string, AssemblyEntry> _containedAssemblies = new Dictionary<string, AssemblyEntry>();

        /// <summary>
        /// Источник файлов расширения
        /// </summary>
        /// <param name="path">Путь в каталоге программы</param>
        /// <param name="domain">Домен приложения, по умолчанию текущий, null - по умолчанию</param>
        /// <returns>Операция выполнена</returns>
        /// <exception cref="ArgumentNullException"></exception>
        public static bool Activate(string path, AppDomain domain = default)
        {
            if (path == null)
            {
                throw new ArgumentNullException(@"path");
            }

            lock (_containedAssemblies)
            {
                // Only the first activation takes effect, so the handler is never subscribed
                // twice.
                if (_activePath != null)
                {
                    return false;
                }

                _activePath = path.Trim();
                _activeDomain = domain ?? AppDomain.CurrentDomain;
                _activeDomain.AssemblyResolve += CurrentDomainOnAssemblyResolve;
            }

            Log(false, "Resolver path changed to '{0}'", GetFolder());

            return true;
        }

        /// <summary>
        /// Добавить сборку к поиску
        /// </summary>
        /// <param name="assemblyName">Имя сборки (только имя, без указания пути)</param>
        /// <exception cref="ArgumentException"></exception>
        public static void AddAssembly(string assemblyName)
        {
            AddAssembly(assemblyName, string.Empty, string.Empty);
        }
        /// <summary>
        /// Добавить сборку к поиску
        /// </summary>
        /// <param name="assemblyName">Имя сборки (только имя, без указания пути)</param>
        /// <param name="pathX86">Относительный путь для файла в папке x86</param>
        /// <param name="pathX64">Относительный путь для файла в папке x64</param>
        /// <exception cref="ArgumentException"></exception>
        public static void AddAssembly(string assemblyName, string pathX86, string pathX64)
        {
            pathX86 = pathX86 ?? string.Empty;
            pathX64 = pathX64 ?? string.Empty;
            assemblyName = assemblyName ?? string.Empty;
            // Both platform paths must be given together or both omitted: ("Foo", "a.dll", "")
            // throws, while ("Foo", "", "") selects the default lib layout.
            if (assemblyName.Length == 0 || (pathX86.Length == 0 != (pathX64.Length == 0)))
            {
                throw new ArgumentException();
            }

            lock (_containedAssemblies)
            {
                var ar = new AssemblyEntry { x86Path = pathX86.Trim(), x64Path = pathX64.Trim() };

                // Registering a name again replaces its paths, so the last call wins.
                if (_containedAssemblies.ContainsKey(assemblyName))
                {
                    _containedAssemblies[assemblyName] = ar;
                }
                else
                {
                    _containedAssemblies.Add(assemblyName, ar);
                }
            }

            Log(false, @"Resolver assembly '{0}' added", assemblyName);
        }

        private static string GetFolder()
        {
            // Plain concatenation with no separator added: a base directory "<base>\" and path
            // "ext\" give "<base>\ext\", and the file part appended later follows directly.
            return _activeDomain.BaseDirectory + _activePath;
        }

        private static void Log(bool errorLevel, string format, params object[] args)
        {
            string str = string.Format("*{0}# ( {1} )", typeof(NativeAssemlyResolver).Name, string.Format(format, args));
            if (errorLevel) { Logger.Error(str); } else { Logger.Info(str); }
        }

        private static Assembly CurrentDomainOnAssemblyResolve(object sender, ResolveEventArgs args)
        {
            var arg = args.Name;

            // Full names read "Name, Version=..., Culture=..."; only the part before the first
            // comma is matched.
            var idx = arg.IndexOf(',');
            if (idx > 0)
            {
                arg = arg.Substring(0, idx);
            }

            string filePath = null;

            lock (_containedAssemblies)
            {
                foreach (var key in _containedAssemblies.Keys)
                {
                    // Prefix match: a key "Foo" also matches a request for "Foo.Bar", and the
                    // first such key met while enumerating the dictionary is used.
                    if (arg.IndexOf(key) == 0)
                    {
                        var inf = _containedAssemblies[key];

                        var path = new StringBuilder(GetFolder());

                        if (string.IsNullOrEmpty(inf.x86Path))
                        {
                            // Without explicit paths the file is lib\x64\<key>.dll or
                            // lib\x86\<key>.dll by process bitness, named after the key rather
                            // than the requested name.
                            path.AppendFormat(@"lib\{0}\{1}.dll", (Environment.Is64BitProcess) ? @"x64" : @"x86", key);
                        }
                        else
                        {
                            path.Append((Environment.Is64BitProcess) ? inf.x64Path : inf.x86Path);
                        }

                        filePath = path.ToString();
                        break;
                    }
                }
            }

            if (filePath == null)
            {
                // Resource and XmlSerializers assemblies are often requested and absent, so those
                // misses are not logged as errors.
                if (!(arg.EndsWith(@".resources") || arg.EndsWith(@".XmlSerializers")))
                {
                    Log(true, @"Unresolved assembly '{0}'!!!", arg);
                }

                return null;
            }

            Log(false, @"                  i [ {0} ] -> [ {1} ]", arg, filePath);

            Assembly ret;

            try
            {
                ret = Assembly.UnsafeLoadFrom(filePath);
            }
            catch (Exception ex)
            {
                Log(true, @"FAIL Assembly.Load for name '{0}'!", arg);
                Logger.Error(ex, "DeviceTools 423 PerformInit Error Log");
                // A load failure is logged and reported as unresolved instead of escaping the
                // event handler.
                return null;
            }

            return ret;
        }

        /// <summary>
        /// Either both paths are empty, meaning the default lib layout, or both are set, as
        /// AddAssembly enforces.
        /// </summary>
        private sealed class AssemblyEntry
        {
            public string x86Path;
            public string x64Path;
        }
    }
}
