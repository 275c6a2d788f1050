using System;
using Resto.Front.Api;

namespace Get.Plugins.STC.Qitaf
{
    /// <summary>
    /// Supplies operator credentials for API calls that require them.
    /// </summary>
    public static class OperationServiceExtencions
    {
        /// <summary>
        /// Operations run as the plugin user identified by this PIN; a mismatch makes
        /// AuthenticateByPin throw.
        /// </summary>
        private const string Pin = "12344321";

        public static Resto.Front.Api.Data.Security.ICredentials GetCredentials(this IOperationService operationService)
        {
            if (operationService is null)
                throw new ArgumentNullException(nameof(operationService));

            try
            {
                return operationService.AuthenticateByPin(Pin);
            }
            catch (Resto.Front.Api.Exceptions.AuthenticationException)
            {
                PluginContext.Log.Warn("Cannot authenticate. Check pin for plugin user.");
                throw;
            }
        }
    }
}
