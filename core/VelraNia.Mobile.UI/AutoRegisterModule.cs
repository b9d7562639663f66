/*
 * Empty Autofac module base type with no registrations of its own.
 */
namespace VelraNia.Mobile.UI
{
    using Autofac;

    public abstract class AutoRegisterModule : Module
    {
    }
}
