using Autofac;
using VelraNia.Mobile.UI.Invoices.InvoiceSearch;

namespace VelraNia.Mobile.Droid.Features.Invoices
{
    public class InvoicePageModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // Each resolve makes a new fragment, and the container never disposes it.
            builder.Register(ctx => new InvoiceSearchIndexFragment()).As<IInvoicePickerView>().ExternallyOwned();
        }
    }
}
