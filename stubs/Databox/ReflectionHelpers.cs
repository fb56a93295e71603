// Stand-in for Databox.Utils (ReflectionHelpers): lists the loaded subclasses of a type.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Databox.Utils
{
    public static class ReflectionHelpers
    {
        public static Type[] GetAllDerivedTypes(AppDomain domain, Type baseType)
        {
            var result = new List<Type>();
            foreach (Assembly assembly in domain.GetAssemblies())
            {
                Type[] types;
                try { types = assembly.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                result.AddRange(types.Where(t => t.IsSubclassOf(baseType)));
            }
            return result.ToArray();
        }
    }
}
