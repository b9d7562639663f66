using System;
using System.Reflection;
using Autofac;

namespace VelraNia.Mobile.Services
{
    /// <summary>
    /// Marks a property that <see cref="ServiceInjector"/> fills from the container.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Method)]
    public class InjectAttribute : Attribute
    {
    }

    /// <summary>
    /// Fills the <see cref="InjectAttribute"/> properties of objects that the container does not create
    /// (activities, fragments, view models). Created once by the container, which it then resolves from.
    /// </summary>
    public class ServiceInjector
    {
        /// <summary>
        /// This field is static, so the scope of the last injector constructed serves every call,
        /// including the extension methods.
        /// </summary>
        private static ILifetimeScope _scope;

        public ServiceInjector(ILifetimeScope scope)
        {
            _scope = scope;
        }

        public static void InjectProperties(object target)
        {
            if (target == null)
                throw new ArgumentNullException(nameof(target));
            if (_scope == null)
                throw new InvalidOperationException("The container has not been built yet.");

            // The walk goes up the hierarchy with DeclaredOnly, so private injectable properties
            // declared in base classes are reached too.
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                foreach (var property in type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // A property with no setter, or whose type is not registered, is left as it
                    // is.
                    if (property.IsDefined(typeof(InjectAttribute)) && property.CanWrite && _scope.TryResolve(property.PropertyType, out var service))
                        property.SetValue(target, service);
                }
            }
        }

        public static void InjectMethod(object target)
        {
            // Each marked method is invoked with every parameter resolved from the scope. Resolve
            // throws if a parameter type is not registered.
            foreach (var method in target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (method.IsDefined(typeof(InjectAttribute)))
                    method.Invoke(target, Array.ConvertAll(method.GetParameters(), p => _scope.Resolve(p.ParameterType)));
            }
        }
    }

    public static class ServiceInjectorExtensions
    {
        public static void InjectProperties(this object target)
        {
            ServiceInjector.InjectProperties(target);
        }

        public static void InjectMethod(this object target)
        {
            ServiceInjector.InjectMethod(target);
        }
    }
}
