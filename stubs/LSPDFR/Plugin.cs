// Stand-in for LSPD First Response: the Plugin base class that LSPDFR loads (not the real LSPDFR).
using System.Collections.Generic;
using System.Reflection;

namespace LSPD_First_Response.Mod.API
{
    public abstract class Plugin
    {
        static readonly List<Assembly> loaded = new List<Assembly>();

        protected Plugin()
        {
            var a = GetType().Assembly;
            lock (loaded) if (!loaded.Contains(a)) loaded.Add(a);
        }

        public abstract void Initialize();
        public abstract void Finally();

        internal static Assembly[] Loaded { get { lock (loaded) return loaded.ToArray(); } }
    }
}
