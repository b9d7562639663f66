/*
 * Creates views by resolving their drivers from the Autofac scope and returning each driver's
 * View. Every method first checks that the view type itself is registered, then resolves
 * ViewDriver of TView or, for pickers, PickerViewDriverBase of TView and T. A param is passed as a
 * TypedParameter keyed on its runtime type.
 */
using System;
using Autofac;
using VelraNia.Mobile.Drivers;
using VelraNia.Mobile.UI.Pickers;

namespace VelraNia.Mobile.UI
{
    public class ViewFactory : IViewFactory
    {
        private readonly ILifetimeScope _scope;

        public ViewFactory(ILifetimeScope scope)
        {
            _scope = scope;
        }

        TView IViewFactory.GetView<TView>()
        {
            CheckViewRegistration<TView>();
            return _scope.Resolve<ViewDriver<TView>>().View;
        }

        TView IViewFactory.GetView<TView>(object param)
        {
            if (param == null) throw new ArgumentNullException("param");
            CheckViewRegistration<TView>();
            // The parameter is keyed by the argument's runtime type, which the modules' TypedAs
            // lookups match against.
            return _scope.Resolve<ViewDriver<TView>>(new TypedParameter(param.GetType(), param)).View;
        }

        private void CheckViewRegistration<TView>()
        {
            // Only the view is checked, not the driver, so a registered view with no driver passes
            // here and fails later in Resolve.
            if (!_scope.IsRegistered<TView>())
                throw new ArgumentException("The " + typeof(TView).Name + " view is not registered in the container.");
        }

        TView IViewFactory.GetPickerView<TView, T>(object param)
        {
            if (param == null) throw new ArgumentNullException("param");

            CheckViewRegistration<TView>();
            return _scope.Resolve<PickerViewDriverBase<TView, T>>(new TypedParameter(param.GetType(), param)).View;
        }

        TView IViewFactory.GetPickerView<TView, T>()
        {
            CheckViewRegistration<TView>();

            return _scope.Resolve<PickerViewDriverBase<TView, T>>().View;
        }
    }
}
