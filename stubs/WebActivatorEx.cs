// Stand-in for WebActivatorEx (not served by any registry here): its two assembly attributes, and
// the activation manager that System.Web starts before the application, which runs the start
// methods they name at once and the shutdown methods when the application domain unloads.
using System;
using System.Linq;

[assembly: System.Web.PreApplicationStartMethod(typeof(WebActivatorEx.ActivationManager), "Run")]

namespace WebActivatorEx
{
    public abstract class MethodAttribute : Attribute
    {
        readonly Type type;
        readonly string methodName;

        protected MethodAttribute(Type type, string methodName)
        {
            this.type = type;
            this.methodName = methodName;
        }

        public void Invoke()
        {
            type.GetMethod(methodName).Invoke(null, null);
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class PreApplicationStartMethodAttribute : MethodAttribute
    {
        public PreApplicationStartMethodAttribute(Type type, string methodName) : base(type, methodName) { }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ApplicationShutdownMethodAttribute : MethodAttribute
    {
        public ApplicationShutdownMethodAttribute(Type type, string methodName) : base(type, methodName) { }
    }

    public static class ActivationManager
    {
        public static void Run()
        {
            var assembly = typeof(ActivationManager).Assembly;
            foreach (var start in assembly.GetCustomAttributes(typeof(PreApplicationStartMethodAttribute), false).Cast<MethodAttribute>())
                start.Invoke();
            AppDomain.CurrentDomain.DomainUnload += (sender, e) =>
            {
                foreach (var stop in assembly.GetCustomAttributes(typeof(ApplicationShutdownMethodAttribute), false).Cast<MethodAttribute>())
                    stop.Invoke();
            };
        }
    }
}
