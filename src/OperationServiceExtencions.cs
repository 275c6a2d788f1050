/*
 * Gets credentials for front operations by authenticating with the PluginUserPin setting;
 * OnPaymentAdded uses them when it saves the guest phone on the order.
 */
using System;
using Resto.Front.Api;

namespace Get.Plugins.STC.Qitaf
{
    public static class OperationServiceExtencions
    {
        public static Resto.Front.Api.Data.Security.ICredentials GetCredentials(this IOperationService operationService)
        {
            // Checked explicitly because an extension method can be called on a null receiver.
            if (operationService is null)
                throw new ArgumentNullException(nameof(operationService));

            try
            {
                // Operations run as the plugin user identified by the PluginUserPin setting; a
                // mismatch makes AuthenticateByPin throw.
                return operationService.AuthenticateByPin(Properties.Settings.Default.PluginUserPin);
            }
            catch (Resto.Front.Api.Exceptions.AuthenticationException)
            {
                // A wrong pin is logged as a warning and the original exception is rethrown
                // unchanged.
                PluginContext.Log.Warn("Cannot authenticate. Check pin for plugin user.");
                throw;
            }
        }
    }
}
