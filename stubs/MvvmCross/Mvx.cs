/*
 * Stand-in for MvvmCross 5's IoC entry point (MvvmCross.Platform.Mvx), handed on to the TinyIoC
 * package's container: singletons given as an instance or as a lazy factory, lazily constructed
 * singletons, and resolution with constructor injection, also of unregistered concrete types.
 */
using System;
using TinyIoC;

namespace MvvmCross.Platform
{
    public static class Mvx
    {
        static TinyIoCContainer s_container = new TinyIoCContainer();

        /// <summary>Starts over with an empty container, as a new start of the app does.</summary>
        public static void Reset()
        {
            s_container = new TinyIoCContainer();
        }

        public static void RegisterSingleton<TInterface>(TInterface service) where TInterface : class
        {
            s_container.Register(service);
        }

        public static void RegisterSingleton<TInterface>(Func<TInterface> serviceConstructor) where TInterface : class
        {
            var service = new Lazy<TInterface>(serviceConstructor);
            s_container.Register<TInterface>((c, p) => service.Value);
        }

        public static void LazyConstructAndRegisterSingleton<TInterface, TType>()
            where TInterface : class
            where TType : class, TInterface
        {
            s_container.Register<TInterface, TType>().AsSingleton();
        }

        public static T Resolve<T>() where T : class
        {
            return s_container.Resolve<T>();
        }

        public static object IocConstruct(Type type)
        {
            return s_container.Resolve(type);
        }
    }
}
