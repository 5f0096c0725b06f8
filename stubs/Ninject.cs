// Stand-in for Ninject and Ninject.Web.Common (not served by any registry here): a small kernel
// with Bind/To/ToMethod that builds unbound concrete classes through their constructors, and the
// Bootstrapper that makes MVC create its controllers through that kernel.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace Ninject
{
    public interface IKernel : IDisposable
    {
        BindingTo<T> Bind<T>();
        object TryGet(Type type);
    }

    public class BindingTo<T>
    {
        readonly StandardKernel kernel;

        internal BindingTo(StandardKernel kernel)
        {
            this.kernel = kernel;
        }

        public void To<TImplementation>() where TImplementation : T
        {
            kernel.bindings[typeof(T)] = () => kernel.TryGet(typeof(TImplementation));
        }

        public void ToMethod(Func<IKernel, T> method)
        {
            kernel.bindings[typeof(T)] = () => method(kernel);
        }
    }

    public class StandardKernel : IKernel
    {
        internal readonly Dictionary<Type, Func<object>> bindings = new Dictionary<Type, Func<object>>();

        public BindingTo<T> Bind<T>()
        {
            return new BindingTo<T>(this);
        }

        // A bound type comes from its binding; an unbound concrete class is built through its
        // widest public constructor; anything else is null.
        public object TryGet(Type type)
        {
            if (bindings.TryGetValue(type, out var binding))
                return binding();
            if (type.IsAbstract || type.IsValueType || type.ContainsGenericParameters)
                return null;
            var constructor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).FirstOrDefault();
            if (constructor == null)
                return null;
            var arguments = constructor.GetParameters().Select(p => TryGet(p.ParameterType)).ToArray();
            return arguments.Contains(null) ? null : constructor.Invoke(arguments);
        }

        public void Dispose()
        {
            bindings.Clear();
        }
    }
}

namespace Ninject.Web.Common
{
    public class Bootstrapper
    {
        static IKernel kernel;

        public IKernel Kernel => kernel;

        public void Initialize(Func<IKernel> createKernel)
        {
            kernel = createKernel();
            DependencyResolver.SetResolver(kernel.TryGet, type => Enumerable.Empty<object>());
        }

        public void ShutDown()
        {
            kernel?.Dispose();
            kernel = null;
        }
    }

    public class OnePerRequestHttpModule : IHttpModule
    {
        public void Init(HttpApplication application) { }
        public void Dispose() { }
    }

    // Hands the application to the IHttpModule bound in the kernel.
    public class NinjectHttpModule : IHttpModule
    {
        public void Init(HttpApplication application)
        {
            (new Bootstrapper().Kernel?.TryGet(typeof(IHttpModule)) as IHttpModule)?.Init(application);
        }

        public void Dispose() { }
    }

    public class HttpApplicationInitializationHttpModule : OnePerRequestHttpModule { }
}
