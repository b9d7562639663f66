/*
 * Abstract Autofac module base; subclasses register their services by overriding Load.
 */
using Autofac;

namespace VelraNia.Mobile.Core
{
    public abstract class AutoRegisterModule : Module
    {
        protected AutoRegisterModule()
        {
        }
    }
}
