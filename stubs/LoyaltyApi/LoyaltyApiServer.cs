// Stand-in for the loyalty points API server: sends OTPs, redeems points against them and reverses redeems.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace LoyaltyApi
{
    public class LoyaltyApiServer : IDisposable
    {
        private record KeptRedeem(long Msisdn, long Amount, DateTime RequestDate);

        private static readonly (int Code, string Description) UnknownGuest = (1, "Unknown guest");

        private readonly HttpListener _listener = new();
        private readonly string _token;
        private readonly string _authorization;
        private readonly Dictionary<long, long> _balances;
        private readonly Dictionary<long, int> _otps = new();
        private readonly Dictionary<string, KeptRedeem> _redeems = new();
        private readonly TextWriter _output;

        /// <summary>Balances are in hundredths, the unit of a redeem's Amount.</summary>
        public LoyaltyApiServer(string prefix, string token, string userName, string password,
            IDictionary<long, long> balances, TextWriter output)
        {
            _listener.Prefixes.Add(prefix);
            _token = token;
            _authorization = "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes(userName + ":" + password));
            _balances = new Dictionary<long, long>(balances);
            _output = output;
        }

        public long Balance(long msisdn)
        {
            lock (_balances)
                return _balances[msisdn];
        }

        /// <summary>Starts listening; the task ends when the server is disposed.</summary>
        public Task Start()
        {
            _listener.Start();
            return Task.Run(async () =>
            {
                try
                {
                    while (true)
                    {
                        var context = await _listener.GetContextAsync();
                        Handle(context);
                        // Close, not Dispose: Dispose drops the connection, which the client may already be reusing.
                        context.Response.Close();
                    }
                }
                catch (Exception ex) when (ex is HttpListenerException or ObjectDisposedException)
                {
                }
            });
        }

        private void Handle(HttpListenerContext context)
        {
            var response = context.Response;
            var request = context.Request;
            if (request.Headers["X-Secret-Token"] != _token || request.Headers["Authorization"] != _authorization)
            {
                response.StatusCode = 401;
                return;
            }

            (int Code, string Description)? error;
            try
            {
                using var body = JsonDocument.Parse(request.InputStream);
                var json = body.RootElement;
                var msisdn = json.GetProperty("Msisdn").GetInt64();
                lock (_balances)
                {
                    switch (request.Url!.AbsolutePath)
                    {
                        case "/api/v1/redemption/otp":
                            error = SendOtp(msisdn);
                            break;
                        case "/api/v1/redemption/redeem" when json.TryGetProperty("RefRequestId", out var refRequestId):
                            error = Reverse(msisdn, refRequestId.GetString(), json.GetProperty("RefRequestDate").GetDateTime());
                            break;
                        case "/api/v1/redemption/redeem":
                            error = Redeem(msisdn, json.GetProperty("PIN").GetInt32(), json.GetProperty("Amount").GetInt64(),
                                json.GetProperty("RequestDate").GetDateTime(), request.Headers["GlobalId"]);
                            break;
                        default:
                            response.StatusCode = 404;
                            return;
                    }
                }
            }
            catch (Exception ex) when (ex is JsonException or KeyNotFoundException or InvalidOperationException or FormatException)
            {
                error = (9, "Malformed request: " + ex.Message);
            }

            response.StatusCode = error is null ? 200 : 400;
            response.ContentType = "application/json";
            var answer = error is { } e
                ? JsonSerializer.SerializeToUtf8Bytes(new { errors = new[] { new { code = e.Code, description = e.Description } } })
                : JsonSerializer.SerializeToUtf8Bytes(new { code = 0, description = "Success" });
            response.OutputStream.Write(answer);
        }

        private (int, string)? SendOtp(long msisdn)
        {
            if (!_balances.ContainsKey(msisdn))
                return UnknownGuest;
            var otp = RandomNumberGenerator.GetInt32(100000, 1000000);
            _otps[msisdn] = otp;
            _output.WriteLine($"SMS to {msisdn}: Your OTP is {otp}");
            return null;
        }

        /// <summary>The PIN must be the guest's last OTP, which a successful redeem uses up.</summary>
        private (int, string)? Redeem(long msisdn, int pin, long amount, DateTime requestDate, string? globalId)
        {
            if (!_balances.TryGetValue(msisdn, out var balance))
                return UnknownGuest;
            if (!_otps.TryGetValue(msisdn, out var otp) || otp != pin)
                return (2, "Wrong PIN");
            if (amount > balance)
                return (3, "Balance too low");
            if (globalId is null)
                return (4, "No GlobalId header");

            _otps.Remove(msisdn);
            _redeems[globalId] = new KeptRedeem(msisdn, amount, requestDate);
            ChangeBalance(msisdn, -amount);
            return null;
        }

        /// <summary>Reverses a redeem once: the kept redeem must match the guest and its request date.</summary>
        private (int, string)? Reverse(long msisdn, string? refRequestId, DateTime refRequestDate)
        {
            if (refRequestId is null || !_redeems.TryGetValue(refRequestId, out var redeem)
                || redeem.Msisdn != msisdn || redeem.RequestDate != refRequestDate)
                return (5, "No redeem to reverse, or it is reversed already");

            _redeems.Remove(refRequestId);
            ChangeBalance(msisdn, redeem.Amount);
            return null;
        }

        private void ChangeBalance(long msisdn, long change)
        {
            _balances[msisdn] += change;
            _output.WriteLine($"Balance of {msisdn}: {_balances[msisdn]}");
        }

        public void Dispose() => _listener.Close();
    }
}
