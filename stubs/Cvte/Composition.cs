// Stand-in for the Cvte.Composition service locator: the start registers shared instances, callers
// get them by type; [Module] classes of given assemblies are created and initialized once.
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;

namespace Cvte.Composition
{
    public class Container
    {
        private readonly ConcurrentDictionary<Type, object> _instances = new ConcurrentDictionary<Type, object>();
        private readonly ConcurrentDictionary<Type, bool> _initializedModules = new ConcurrentDictionary<Type, bool>();

        public static Container Current { get; } = new Container();

        public void Register<T>(T instance) => _instances[typeof(T)] = instance;

        /// <summary>The registered instance, or the default when nothing is registered for T.</summary>
        public T Get<T>() => _instances.TryGetValue(typeof(T), out var instance) ? (T)instance : default(T);

        public void InitializeModules(params Assembly[] assemblies)
        {
            var modules = assemblies.SelectMany(a => a.GetTypes())
                .Where(t => typeof(IModule).IsAssignableFrom(t) && !t.IsAbstract && t.GetCustomAttribute<ModuleAttribute>() != null);
            foreach (var type in modules)
            {
                if (_initializedModules.TryAdd(type, true))
                {
                    ((IModule)Activator.CreateInstance(type)).Initialize();
                }
            }
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ModuleAttribute : Attribute
    {
    }

    public interface IModule
    {
        void Initialize();
    }
}
