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

        /// <summary>Registers one shared instance, made by the factory on first use.</summary>
        public void Register<T>(Func<T> factory) => _instances[typeof(T)] = new Lazy<T>(factory);

        /// <summary>The registered instance, or the default when nothing is registered for T.</summary>
        public T Get<T>()
        {
            if (!_instances.TryGetValue(typeof(T), out var instance)) return default(T);
            return instance is Lazy<T> lazy ? lazy.Value : (T)instance;
        }

        public void InitializeModules(params Assembly[] assemblies)
        {
            var modules = assemblies.SelectMany(LoadableTypes)
                .Where(t => typeof(IModule).IsAssignableFrom(t) && !t.IsAbstract && t.GetCustomAttribute<ModuleAttribute>() != null);
            foreach (var type in modules)
            {
                if (_initializedModules.TryAdd(type, true))
                {
                    ((IModule)Activator.CreateInstance(type)).Initialize();
                }
            }
        }

        /// <summary>The types of the assembly that can be loaded here.</summary>
        private static Type[] LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null).ToArray();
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
