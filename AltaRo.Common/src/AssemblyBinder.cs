using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Reflection;
using NLog;

namespace AltaRo.Common
{
    /// <summary>
    /// This class is needed by Jallatix assemblies to reuse Serialized
    /// objects without "Could not load file or assembly 'JallatixGaugeStatusViewer' 
    /// or one of its dependencies" exceptions
    /// </summary>
    sealed internal class AssemblyBinder : SerializationBinder
    {
        private static NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();

        public override Type BindToType(string assemblyName, string typeName)
        {
            Type deserType = null;
            try
            {
                //Strip off the version and culture info from the assembly name and bind the type
                //from the loaded assembly with the same simple name.

                string assembly = assemblyName.Split(',')[0];
                // Only assemblies already loaded into the current AppDomain are searched; an
                // assembly that is not loaded yet is never found, and null is returned.
                Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();

                foreach (var assembly_instance in assemblies)
                {
                    // Matches on the simple name only, so a serialized type from another version
                    // or culture of the same assembly still binds.
                    if (assembly_instance.FullName.Split(',')[0] == assembly)
                    {
                        deserType = assembly_instance.GetType(typeName);
                        break;
                    }
                }

            }
            catch (Exception e)
            {
                // Any failure is logged and swallowed; the caller gets null and the serializer
                // decides what happens next.
                _logger.Error(e, "BindToType");
            }

            return deserType;
        }
    }
}
