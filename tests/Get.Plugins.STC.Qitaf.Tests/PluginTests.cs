/*
 * Tests of the STCQitaf payment processor. For each test, xUnit creates a new instance, which sets
 * up a fresh front with one user and a new order, creates a new plug-in, and disposes that plug-in
 * afterwards. The static constructor starts one loyalty API server that all tests share, so tests
 * compare balances with a reading taken first rather than with fixed totals. Tests answer the
 * processor's dialogs from queued answers and read each OTP from the server's SMS output. Results
 * are checked through the server's balances, the order's external data, and the popups and
 * exceptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Front;
using Get.Plugins.STC.Qitaf.Properties;
using LoyaltyApi;
using Resto.Front.Api;
using Resto.Front.Api.Data.View;
using Resto.Front.Api.Exceptions;
using Xunit;

namespace Get.Plugins.STC.Qitaf.Tests
{
    /// <summary>
    /// Starts the front stand-in as its start does, but behind its licence check, and creates the plug-in as the
    /// front does once the plug-in is licensed; the payment jobs reach the loyalty API stand-in on loopback.
    /// </summary>
    public class PluginTests : IDisposable
    {
        /// <summary>
        /// The front issues credentials only for a user with a matching PIN. The test that sets up
        /// a front whose user has another PIN expects OnPaymentAdded to fail, so the tests take
        /// this as the PIN the plug-in signs in with.
        /// </summary>
        private const string PluginUserPin = "12344321";
        /// <summary>
        /// The only guest with a balance on the server, 1000000 hundredths. UnknownGuest has none,
        /// so the server answers it with code 1, "Unknown guest".
        /// </summary>
        private const int Guest = 501234567;
        private const int UnknownGuest = 509999999;

        /// <summary>
        /// The server writes its SMS and balance lines here from its listener task, hence the
        /// synchronized writer. LastOtp reads the OTPs back from it.
        /// </summary>
        private static readonly StringWriter ApiOutput = new();
        private static readonly LoyaltyApiServer Api;

        /// <summary>
        /// Field initializers run in textual order, so SetUp sets PluginContext.Log and Operations
        /// before the plug-in below is created and registers its processor with this front.
        /// </summary>
        private readonly OperationService _front = Front.Program.SetUp(new User("Plugin", PluginUserPin));
        private readonly STCQitafPlugin _plugin = new();
        /// <summary>
        /// Set in the constructor because a field initializer cannot use the instance field _front.
        /// </summary>
        private readonly Order _order;

        public PluginTests() => _order = _front.CreateOrder();

        /// <summary>
        /// Throws KeyNotFoundException once the plug-in has been disposed and its registration
        /// removed.
        /// </summary>
        private IPaymentProcessor Processor => _front.PaymentSystems["STCQitaf"];

        /// <summary>Points the plug-in's settings at the loyalty API stand-in before ApiClient first reads them.</summary>
        static PluginTests()
        {
            // Binding to port 0 lets the system pick a free port. The probe is stopped so the
            // HttpListener can take the same port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();

            // These must match the server's token and credentials given below, or every request
            // gets a 401 answer.
            Settings.Default.ApiURL = url;
            Settings.Default.Token = "test-token";
            Settings.Default.UserName = "cashdesk";
            Settings.Default.Password = "secret";
            Api = new LoyaltyApiServer(url, "test-token", "cashdesk", "secret",
                new Dictionary<long, long> { [Guest] = 1000000 }, TextWriter.Synchronized(ApiOutput));
            // Started once for all tests and left running; its task is not awaited.
            Api.Start();
        }

        /// <summary>
        /// The last match is the newest OTP, the only one the server still accepts for that guest.
        /// It throws if no OTP has been sent yet.
        /// </summary>
        private static string LastOtp() => Regex.Matches(ApiOutput.ToString(), @"Your OTP is (\d+)").Last().Groups[1].Value;

        /// <summary>
        /// The front is passed as the operation service, which is how the plug-in stores
        /// PhoneNumber on _order.
        /// </summary>
        private void AddPayment(ViewManager view) =>
            Processor.OnPaymentAdded(_order, null!, null!, _front, null!, view, new PaymentDataContext());

        private void AddGuestPayment() => AddPayment(new ViewManager(new NumberInputDialogResult(Guest)));

        /// <summary>
        /// A fresh transaction id each time. The returned context keeps the custom data that
        /// ReturnPayment and EmergencyCancelPayment get back later.
        /// </summary>
        private PaymentDataContext Pay(decimal sum, ViewManager view)
        {
            var context = new PaymentDataContext();
            Processor.Pay(sum, _order, null!, Guid.NewGuid(), null!, null!, _front, null!, view, context);
            return context;
        }

        /// <summary>
        /// The guest payment must come first, so an OTP is sent and the phone is on the order
        /// before LastOtp reads it.
        /// </summary>
        private PaymentDataContext AddAndPay(decimal sum)
        {
            AddGuestPayment();
            return Pay(sum, new ViewManager(new StringInputDialogResult(LastOtp())));
        }

        public void Dispose() => _plugin.Dispose();

        [Fact]
        public void PluginStart_RegistersPaymentSystemAndNotifies_DisposeUnregisters()
        {
            Assert.Equal("STCQitaf plugin", Processor.PaymentSystemName);
            Assert.Equal(("Plugin launched successfully!", "STCQitaf Plugin"), _front.Notifications.Single());

            _plugin.Dispose();

            Assert.Empty(_front.PaymentSystems);
        }

        [Fact]
        public void OnPaymentAdded_SendsOtpAndStoresPhoneOnOrder()
        {
            // The output length is noted first so the check only sees what this call writes.
            var sent = ApiOutput.ToString().Length;

            AddGuestPayment();

            Assert.Contains($"SMS to {Guest}: Your OTP is", ApiOutput.ToString().Substring(sent));
            Assert.Equal(Guest.ToString(), _order.ExternalData["PhoneNumber"]);
        }

        [Fact]
        public void OnPaymentAdded_UnknownGuestCancelOrWrongPluginPin_StoresNothing()
        {
            var view = new ViewManager(new NumberInputDialogResult(UnknownGuest));
            AddPayment(view);
            // The server's error code and description reach the cashier as an error popup.
            Assert.Equal(("Error", "Code: 1\nDescription: Unknown guest"), view.Popups.Single());

            var sent = ApiOutput.ToString();
            // A cancelled dialog sends no request, so the server output is unchanged.
            AddPayment(new ViewManager((IInputDialogResult?)null));
            Assert.Equal(sent, ApiOutput.ToString());

            Assert.Empty(_order.ExternalData);

            // SetUp replaces PluginContext, so the new plug-in works with otherFront, whose user
            // PIN differs from the plug-in's. The front's AuthenticationException is expected to
            // come out as PaymentActionFailedException.
            var otherFront = Front.Program.SetUp(new User("Plugin", "00000000"));
            using var plugin = new STCQitafPlugin();
            var order = otherFront.CreateOrder();
            Assert.Throws<PaymentActionFailedException>(() => otherFront.PaymentSystems["STCQitaf"].OnPaymentAdded(order,
                null!, null!, otherFront, null!, new ViewManager(new NumberInputDialogResult(Guest)), new PaymentDataContext()));
            Assert.Empty(order.ExternalData);
        }

        [Fact]
        public void Pay_TypedOtp_RedeemsSumInHundredthsAndSetsReportInfo()
        {
            var balance = Api.Balance(Guest);

            // 12.345 × 100 = 1234.5 gives 1234 here, while 12.355 gives 1236 below, so halves are
            // expected to go to the even hundredth.
            var context = AddAndPay(12.345m);

            Assert.Equal(balance - 1234, Api.Balance(Guest));
            Assert.Equal((Guest.ToString(), Guest.ToString()), context.InfoForReports);
        }

        [Fact]
        public void Pay_CancelledDialogFails_ScannedOtpRedeems()
        {
            AddGuestPayment();
            var balance = Api.Balance(Guest);
            // The first Pay dequeues null (cancelled) and fails. The second gets the scanned OTP,
            // which is still valid because no redeem used it up.
            var view = new ViewManager(null, new BarcodeInputDialogResult(LastOtp()));

            Assert.Throws<PaymentActionFailedException>(() => Pay(12.355m, view));
            Assert.Equal(balance, Api.Balance(Guest));

            Pay(12.355m, view);

            Assert.Equal(balance - 1236, Api.Balance(Guest));
        }

        [Fact]
        public void Pay_WrongOtpOrNoPhone_FailsAndKeepsBalance()
        {
            // No guest payment was added to this fresh order, so it has no PhoneNumber and Pay
            // fails before any redeem.
            var noPhone = Assert.Throws<PaymentActionFailedException>(() => Pay(1m, new ViewManager(new StringInputDialogResult("1"))));
            Assert.Contains("phone number from cache is empty", noPhone.Message);

            AddGuestPayment();
            var balance = Api.Balance(Guest);
            // Any value other than the real OTP, so the server answers code 2.
            var wrongOtp = LastOtp() == "111111" ? "222222" : "111111";
            var failure = Assert.Throws<PaymentActionFailedException>(() => Pay(1m, new ViewManager(new StringInputDialogResult(wrongOtp))));

            Assert.Contains("Wrong PIN", failure.Message);
            Assert.Equal(balance, Api.Balance(Guest));
        }

        [Fact]
        public void ReturnAndEmergencyCancel_ReverseRedeemOnce()
        {
            var balance = Api.Balance(Guest);
            var returned = AddAndPay(5m);
            var cancelled = AddAndPay(7m);
            var view = new ViewManager();

            Processor.ReturnPayment(5m, null, Guid.Empty, Guid.Empty, null!, null!, null!, view, returned);
            // With no order id, this return reverses nothing and shows no popup: the balance is
            // still 500 + 700 = 1200 below the start.
            Assert.Equal(balance - 1200, Api.Balance(Guest));

            Processor.ReturnPayment(5m, _order.Id, Guid.Empty, Guid.Empty, null!, null!, null!, view, returned);
            Processor.EmergencyCancelPayment(7m, _order.Id, Guid.Empty, Guid.Empty, null!, null!, null!, view, cancelled);
            Assert.Equal(balance, Api.Balance(Guest));
            Assert.Equal(2, view.Popups.Count(p => p == ("Info", "Revers redeem successfully completed!")));

            // The server dropped the kept redeem when it was reversed, so a second reverse gets
            // code 5.
            var again = Assert.Throws<PaymentActionFailedException>(() =>
                Processor.ReturnPayment(5m, _order.Id, Guid.Empty, Guid.Empty, null!, null!, null!, view, returned));
            Assert.Contains("reversed already", again.Message);
            Assert.Equal(balance, Api.Balance(Guest));
            Assert.Equal(2, view.Popups.Count);

            AddGuestPayment();
            var concurrent = new PaymentDataContext();
            // Calls ApiClient directly for 300 hundredths, with an unknown guest's OTP request
            // sent while it is still running. The later return then expects the concurrent context
            // to hold what reversing that redeem needs.
            var redeem = ApiClient.RedeemPoints(concurrent, Guest, int.Parse(LastOtp()), 300);
            ApiClient.GetOtpCode(UnknownGuest).Wait();
            Assert.True(redeem.Result);
            Processor.ReturnPayment(3m, _order.Id, Guid.Empty, Guid.Empty, null!, null!, null!, view, concurrent);
            Assert.Equal(balance, Api.Balance(Guest));
        }

        [Fact]
        public void ReturnPaymentWithoutOrder_IsRefused()
        {
            // A return that has no order behind it is expected to fail outright.
            Assert.Throws<PaymentActionFailedException>(() =>
                Processor.ReturnPaymentWithoutOrder(1m, null, Guid.Empty, null!, null!, null!, new ViewManager()));
        }
    }
}
