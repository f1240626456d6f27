using System;
using System.Linq;
using System.Reflection;
using SolleNix.Utils.Common;
using SolleNix.Utils.Logging;

namespace SolleNixVpn.Commons.Application
{
    public static class ApplicationUtils
    {
        /// <summary>
        /// Loads each assembly that the program references; a missing one stops the start
        /// </summary>
        public static void CheckCurrentAssemblyDependencyTree()
        {
            foreach (AssemblyName reference in Assembly.GetExecutingAssembly().GetReferencedAssemblies())
            {
                try
                {
                    // Loading eagerly makes a missing dependency fail here rather than at first
                    // use.
                    Assembly.Load(reference);
                }
                catch (Exception ex)
                {
                    Logger.Error("Cannot load assembly {0}: {1}", reference.FullName, ex);
                    // Rethrown after logging so that the start stops.
                    throw;
                }
            }
        }

        /// <summary>
        /// Name and version of the program's assembly and of each assembly that it references
        /// </summary>
        public static string GetFullInfoAboutSubModules()
        {
            Assembly assembly = Assembly.GetExecutingAssembly();
            return StringUtils.Join(Environment.NewLine, new[] { assembly.GetName() }
                .Concat(assembly.GetReferencedAssemblies())
                .Select(name => name.Name + " " + name.Version));
        }
    }
}
