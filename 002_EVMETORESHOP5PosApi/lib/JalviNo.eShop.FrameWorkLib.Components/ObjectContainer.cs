using System;
using System.Collections.Concurrent;

namespace JalviNo.eShop.FrameWorkLib.Components
{
    /// <summary>
    /// The service locator of the POS framework: the application start registers one instance per
    /// service interface, and the controllers resolve it.
    /// </summary>
    public static class ObjectContainer
    {
        private static readonly ConcurrentDictionary<Type, object> _services = new ConcurrentDictionary<Type, object>();

        /// <summary>
        /// Registers instance as the service T; a later registration of T replaces it.
        /// </summary>
        public static void Register<T>(T instance) where T : class
        {
            _services[typeof(T)] = instance;
        }

        /// <summary>
        /// The instance registered as T. Throws when nothing is registered as T.
        /// </summary>
        public static T Resolve<T>() where T : class
        {
            object instance;
            if (!_services.TryGetValue(typeof(T), out instance))
            {
                throw new InvalidOperationException("No service registered as " + typeof(T).FullName);
            }
            return (T)instance;
        }
    }
}
