/*
 * Abstract hook that subclasses implement to run setup against an Autofac component context.
 */
using Autofac;

namespace VelraNia.Mobile.Core
{
    public abstract class ApplicationHandler
    {
        public abstract void OnInitialize(IComponentContext context);
    }
}
