/*
 * Sends JSON POST requests to a remote redemption API and turns the replies into BaseResponse
 * objects. One static HttpClient serves every call. It is built once in the static constructor
 * from the settings' base URL, a token header and Basic credentials. GetOtpCode, RedeemPoints and
 * ReverseRedeem each build a request DTO and pass it through PostRequest. PostRequest logs the
 * call, adds a GlobalId header and maps an error body to its first error entry. RedeemPoints
 * stores in the payment's custom data the reference that a later ReverseRedeem sends back.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Get.Plugins.STC.Qitaf.Dto;
using Get.Plugins.STC.Qitaf.Model;
using Resto.Front.Api;
using Resto.Front.Api.Extensions;

#nullable enable

namespace Get.Plugins.STC.Qitaf
{
    public class ApiClient : IDisposable
    {
        /// <summary>
        /// A reply counts as success only when its code equals ApiSuccessesStatusCode and its
        /// description equals ApiSuccessesStatus exactly, compared ordinally and case-sensitively
        /// by String.Equals.
        /// </summary>
        private const string ApiSuccessesStatus = "Success";
        private const int ApiSuccessesStatusCode = 0;
        private const string SuccessfullTransactionKey = "SuccessfullTransactionGlobalId";
        /// <summary>
        /// Shared by all calls, so its default headers apply to every request; per-request values
        /// such as GlobalId go on each HttpRequestMessage instead.
        /// </summary>
        private static readonly HttpClient _client;
        private static readonly HttpClientHandler _clientHandler;

        /// <summary>
        /// Runs once, before ApiClient is first used, so the settings read here stay fixed for the
        /// process. If ApiURL is not an absolute URI, the Uri constructor throws and every later
        /// use of ApiClient fails with TypeInitializationException.
        /// </summary>
        static ApiClient()
        {
            _clientHandler = new HttpClientHandler();
            _client = new HttpClient(_clientHandler) { BaseAddress = new Uri(Properties.Settings.Default.ApiURL) };
            AddDefaultRequestHeaders();
        }

        private static void AddDefaultRequestHeaders()
        {
            _client.DefaultRequestHeaders.Add("X-Secret-Token", Properties.Settings.Default.Token);
            _client.DefaultRequestHeaders.Authorization = GetAuthHeaderValue();
        }

        private static AuthenticationHeaderValue GetAuthHeaderValue()
        {
            // Joins the user name and password with a colon and Base64-encodes the ASCII bytes;
            // user "a" and password "b" give "a:b", which becomes "YTpi". Non-ASCII characters
            // become '?' before encoding.
            byte[] bytes = Encoding.ASCII.GetBytes(Properties.Settings.Default.UserName + ":" + Properties.Settings.Default.Password);
            string base64 = Convert.ToBase64String(bytes);
            return new AuthenticationHeaderValue("Basic", base64);
        }

        /// <summary>
        /// On a 2xx status it returns the parsed body, which is null for an empty body. On any
        /// other status it returns the first entry of an errors array, or throws ApiClientException
        /// with the status, body and reason when there is none. Every exception is logged and
        /// rethrown.
        /// </summary>
        private static async Task<BaseResponse?> PostRequest(IRequest requestBody, string endpoint, string? requestGlobalId = null)
        {
            // Assigned before the try so the finally block always has an instance to dispose, even
            // if serialization throws.
            var request = new HttpRequestMessage();
            try
            {
                var json = Newtonsoft.Json.JsonConvert.SerializeObject(requestBody);
                PluginContext.Log.Info("================== POST REQUEST ==================");
                PluginContext.Log.Info("=====================  URI =======================");
                PluginContext.Log.Info(_client.BaseAddress?.ToString() + endpoint);
                PluginContext.Log.Info("==================================================");
                PluginContext.Log.Info("====================== BODY =====================");
                PluginContext.Log.Info(json);
                PluginContext.Log.Info("==================================================");

                request = new HttpRequestMessage
                {
                    Content = new StringContent(json, Encoding.UTF8, "application/json"),
                    Method = HttpMethod.Post,
                    RequestUri = new Uri(endpoint, UriKind.Relative)
                };

                // A fresh GUID per request, unless the caller passes its own. RedeemPoints passes one
                // to build the reverse reference.
                requestGlobalId ??= Guid.NewGuid().ToString();
                request.Headers.Add("GlobalId", requestGlobalId);
                
                PluginContext.Log.Info("====================== HEADER GLOBAL ID =====================");
                PluginContext.Log.Info(requestGlobalId);

                var response = await _client.SendAsync(request);

                PluginContext.Log.Info("================= RESPONSE ======================");
                PluginContext.Log.Info($@"====== STATUS CODE: {response.StatusCode} ===== REASON: {response.ReasonPhrase} =====");

                // Read before the status check because both the success branch and the error
                // branch parse it.
                var responseContent = await response.Content.ReadAsStringAsync();
                if (response.IsSuccessStatusCode)
                {
                    PluginContext.Log.Info("================== CONTENT ===================");
                    PluginContext.Log.Info(responseContent);
                    PluginContext.Log.Info("==================================================");
                    return Newtonsoft.Json.JsonConvert.DeserializeObject<BaseResponse>(responseContent);
                }

                // Expects a body shaped like {"errors":[{"code":..,"description":..}]}; only the
                // first entry is returned, and the others are only logged.
                var errorResult = Newtonsoft.Json.JsonConvert.DeserializeObject<BaseErrorResponse>(responseContent);
                if (errorResult?.Errors != null && errorResult.Errors.Any())
                {
                    PluginContext.Log.Error("Request returned errors from server!");
                    foreach (var error in errorResult.Errors)
                        PluginContext.Log.Error($"Error code: {error.Code} error description: {error.Description}");

                    return errorResult.Errors.FirstOrDefault();
                }
                
                // Reached when an error body has no errors array, an empty one, or parses to null.
                throw new ApiClientException($"Status code = {response.StatusCode}, responseContent = {responseContent}, reason = {response.ReasonPhrase}");
            }
            catch (Exception ex)
            {
                // Also catches the ApiClientException thrown just above, so such failures are
                // logged here and again by the public caller.
                PluginContext.Log.Error($"GOT {ex.GetType()} EXCEPTION IN POST REQUEST!", ex);
                throw;
            }
            finally
            {
                request.Dispose();
            }
        }

        /// <summary>
        /// Asks the API to send a one-time code to the guest's phone; the body carries the number
        /// as Msisdn, the configured branch and terminal IDs, and the current local time.
        /// </summary>
        public static async Task<BaseResponse?> GetOtpCode(int guestPhone)
        {
            try
            {
                var request = new BaseRequest(guestPhone);
                return await PostRequest(request, "api/v1/redemption/otp");
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error("Got exception in GetOtpCode", ex);
                throw;
            }
        }

        /// <summary>
        /// Returns true only for the success code and description. Any other reply, including an
        /// error entry, is thrown as ApiClientException carrying the reply as JSON, so a failure
        /// reaches the caller as an exception. On success it stores the request time, this
        /// request's GlobalId and the phone in the payment context for a later reversal.
        /// </summary>
        public static async Task<bool> RedeemPoints(IPaymentDataContext paymentDataContext, int guestPhone, int pin, int amount)
        {
            try
            {
                // Captured once so the same timestamp goes into the request body and into the
                // stored reversal data.
                var requestDateTime = DateTime.Now;
                var requestGlobalId = Guid.NewGuid().ToString();
                var request = new RedeemPointsRequest(guestPhone, requestDateTime,pin,amount);
                var response = await PostRequest(request, "api/v1/redemption/redeem", requestGlobalId);
                if (response.Code == ApiSuccessesStatusCode
                    && String.Equals(response.Description, ApiSuccessesStatus))
                {
                    PluginContext.Log.Info("Redeem points successfully completed!");
                    var dataForReverseRedeem = new ReverseRedeemRequestParams(requestDateTime, requestGlobalId, guestPhone);
                    paymentDataContext.SetCustomData(dataForReverseRedeem);
                    return true;
                }

                throw new ApiClientException(Newtonsoft.Json.JsonConvert.SerializeObject(response));
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error("Got exception in RedeemPoints", ex);
                throw;
            }
        }

        /// <summary>
        /// Sends the stored phone, GlobalId and date as RefRequestId and RefRequestDate; the
        /// reversal request itself gets a fresh GlobalId and the current time.
        /// </summary>
        public static async Task<BaseResponse?> ReverseRedeem(ReverseRedeemRequestParams redeemRequestParams)
        {
            try
            {
                var request = new ReversRedeemRequest(redeemRequestParams.GuestPhone, redeemRequestParams.RequestGlobalId, redeemRequestParams.RequestDate);
                return await PostRequest(request, "api/v1/redemption/redeem");
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error("Got exception in RedeemPoints", ex);
                throw;
            }
        }

        /// <summary>
        /// Disposes the static client and handler that all callers share; afterwards any request
        /// through ApiClient throws ObjectDisposedException.
        /// </summary>
        public void Dispose()
        {
            _client.Dispose();
            _clientHandler.Dispose();
            GC.SuppressFinalize(this);
        }
    }
}
