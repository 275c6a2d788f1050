using System;
using System.Diagnostics;
using System.Reactive.Disposables;

using Resto.Front.Api;
using Resto.Front.Api.Attributes;

namespace Get.Plugins.STC.Qitaf
{
    /// <summary>
    /// License module id checked by the front at plugin load.
    /// </summary>
    [PluginLicenseModuleId(21016318)]
    public class STCQitafPlugin : IFrontPlugin, IDisposable
    {
        private CompositeDisposable? _subscription;
        private PaymentProcessor _paymentProcessor;

        public STCQitafPlugin()
        {
            // Prompts to attach a debugger when a debug build of the plugin starts.
#if DEBUG
            Debugger.Launch();
#endif
            
            _paymentProcessor = new PaymentProcessor();

            // Registering adds a subscription; disposing it in Dispose unregisters the payment
            // system.
            _subscription = new CompositeDisposable
            {
                PluginContext.Operations.RegisterPaymentSystem(_paymentProcessor,false),
            };
            
            PluginContext.Operations.AddNotificationMessage("Plugin launched successfully!","STCQitaf Plugin");
        }

        public void Dispose() => _subscription?.Dispose();
    }
}
