/*
 * Creates instances of every concrete type that implements T, found in the files matching a search
 * pattern in the application base directory. A failure is logged once per file, and the instances
 * from the other files are still returned.
 */
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace AltaRo.Common
{
    public static class AssemblyLoader
    {
        static Logger Logger = LogManager.GetCurrentClassLogger();

        public static List<T> GetInstances<T>(string assemblySearchPattern, params object[] args)
        {
            var result = new List<T>();

            string[] assemblies = System.IO.Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, assemblySearchPattern);

            foreach (var assembly in assemblies)
            {
                try
                {
                    // T must be an interface, because GetInterfaces lists only interfaces. args
                    // must fit a constructor of each matching type. ToArray runs inside the try,
                    // so one type that throws drops every instance from that file.
                    result.AddRange(
                        Assembly.LoadFrom(assembly).GetTypes().Where(type => (type.GetInterfaces().Contains(typeof(T)) && !type.IsAbstract)).Select(type => (T)Activator.CreateInstance(type, args)).ToArray());
                }
                catch (Exception loadExp)
                {
                    Logger.Error(loadExp, "Error occured while loading " + assembly);
                }
            }
            return result;
        }
    }
}
