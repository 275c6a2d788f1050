/*
 * Runs a points payment across front callbacks. When the payment is added, the cashier enters the
 * guest's phone and an OTP is requested; on success the number is saved on the order under
 * PhoneNumberKey. Pay asks for the OTP, reads the phone back, converts the sum to hundredths and
 * redeems it, which puts reversal data into the payment context. ReturnPayment and
 * EmergencyCancelPayment read that data and reverse the redeem.
 */
using System;
using System.Linq;

using Get.Plugins.STC.Qitaf.Dto;
using Get.Plugins.STC.Qitaf.Model;

using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Organization;
using Resto.Front.Api.Data.Payments;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Data.View;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.Extensions;
using Resto.Front.Api.UI;

namespace Get.Plugins.STC.Qitaf
{
    public class PaymentProcessor : IPaymentProcessor
    {
        public string PaymentSystemKey { get; } = "STCQitaf";
        public string PaymentSystemName { get; } = "STCQitaf plugin";
        private const string ApiSuccessesStatus = "Success";
        private const int ApiSuccessesStatusCode= 0;
        private const string PhoneNumberKey = "PhoneNumber";

        /// <summary>
        /// Does nothing; the phone and OTP are collected in OnPaymentAdded and Pay.
        /// </summary>
        public void CollectData(Guid orderId, Guid paymentTypeId, IUser cashier, IReceiptPrinter printer,
            IViewManager viewManager, IPaymentDataContext context)
        {
            
        }

        /// <summary>
        /// A cancelled dialog returns without any request. A non-success reply shows its code and
        /// description in a popup and saves no phone, so a later Pay fails on the empty phone
        /// check.
        /// </summary>
        public void OnPaymentAdded(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            try
            {
                var inputDialogResult = viewManager.ShowInputDialog("Enter a guest phone number", 
                    InputDialogTypes.Number);
                if (inputDialogResult is null)
                    return;

                if (inputDialogResult is NumberInputDialogResult result)
                {
                    // Waits synchronously for the HTTP call on the calling thread.
                    var response = ApiClient.GetOtpCode(result.Number).Result;
                    if (response.Code == ApiSuccessesStatusCode
                        && String.Equals(response.Description, ApiSuccessesStatus))
                    {
                        PluginContext.Log.Info("Otp code successfully sent to guest phone!");
                        // Stored as text, so 501234567 becomes "501234567"; Pay parses it back
                        // with Convert.ToInt32 under the same key.
                        operationService.AddOrderExternalData(PhoneNumberKey, result.Number.ToString(),
                            false, order, operationService.GetCredentials());
                    }
                    else
                        viewManager.ShowErrorPopup($"Code: {response.Code}\nDescription: {response.Description}");
                }
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error("Got exception in OnPaymentAdded", ex);
                // Every failure is rethrown as PaymentActionFailedException with only the message.
                // Because .Result wraps async failures in AggregateException, that message is
                // usually the wrapper's, and the inner detail remains only in the log.
                throw new PaymentActionFailedException(ex.Message);
            }
        }

        public void Pay(decimal sum, IOrder order, IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale,
            IUser cashier, IOperationService operationService, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            try
            {
                IInputDialogResult inputDialogResult;
                
                // A cancelled dialog returns null, which fails the payment; the cashier may pay again.
                do
                {
                    inputDialogResult = viewManager.ShowExtendedInputDialog("Please enter a OTP code from the client’s mobile phone",
                        "",
                        new ExtendedInputDialogSettings()
                        {
                            EnableNumericString = true,
                            EnableBarcode = true,
                            TabTitleNumericString = "Enter or scan OTP code"
                        });
                    if (inputDialogResult is null)
                        throw new PaymentActionFailedException("Entering the OTP code was cancelled.");
                } while (inputDialogResult is null);

                // Stays 0 if the dialog returns a type other than string or barcode.
                // Convert.ToInt32 drops leading zeros ("0123" becomes 123), throws FormatException
                // for non-digits and OverflowException above 2147483647.
                int otp = 0;
                switch (inputDialogResult)
                {
                    case StringInputDialogResult stringInputDialogResult:
                        otp = Convert.ToInt32(stringInputDialogResult.Result);
                        break;
                    case BarcodeInputDialogResult barcodeInputDialogResult:
                        otp = Convert.ToInt32(barcodeInputDialogResult.Barcode);
                        break;
                }
                // Written by OnPaymentAdded; it is empty when that step was cancelled or the OTP
                // request failed.
                var phoneNumberForRedeem = order.TryGetOrderExternalDataByKey(PhoneNumberKey);
                if (string.IsNullOrEmpty(phoneNumberForRedeem))
                    throw new PaymentActionFailedException("Can't pay order, because phone number from cache is empty, please contact technical support!");

                var phoneNumber = Convert.ToInt32(phoneNumberForRedeem);
                // Math.Round on a decimal rounds midpoints to even: 12.345 becomes 1234.5 and then
                // 1234, while 12.355 becomes 1236. The int cast throws OverflowException for sums
                // above about 21 million.
                var amountForRedeem = (int) Math.Round(sum*100);
                // Blocks on the HTTP call; on success the reversal data is already in the payment
                // context.
                var redemptionPointsSuccessfull = ApiClient.RedeemPoints(context,phoneNumber, otp, amountForRedeem).Result;

                if (redemptionPointsSuccessfull)
                    context.SetInfoForReports(phoneNumber.ToString(), phoneNumber.ToString());
                else
                    throw new PaymentActionFailedException("Unknown error in PAY,please contact technical support!");
            }
            catch (Exception ex)
            {
                PluginContext.Log.Error("Got exception in Pay", ex);
                // Wraps every failure, including the cancelled-dialog and empty-phone cases, as
                // PaymentActionFailedException with only its message.
                throw new PaymentActionFailedException(ex.Message);
            }
        }

        /// <summary>
        /// Emergency cancellation follows the same reversal path as a normal return.
        /// </summary>
        public void EmergencyCancelPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale,
            IUser cashier, IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            ReturnPayment(sum,orderId,paymentTypeId,transactionId,pointOfSale,cashier,printer,viewManager,context);
        }

        public void ReturnPayment(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale, IUser cashier,
            IReceiptPrinter printer, IViewManager viewManager, IPaymentDataContext context)
        {
            // Without an order ID nothing is reversed and the method returns without error.
            if (orderId.HasValue)
            {
                var order = Resto.Front.Api.PluginContext.Operations.GetOrderById(orderId.Value);
                // Reads the data that RedeemPoints stored for this payment, so the reversal names
                // that redeem's GlobalId and time.
                var dataForReverseRedeem = context.GetCustomData<ReverseRedeemRequestParams>();
                var response = ApiClient.ReverseRedeem(dataForReverseRedeem).Result;

                // A failed reversal is thrown, so the front shows it and the return does not complete.
                if (response.Code == ApiSuccessesStatusCode
                    && String.Equals(response.Description, ApiSuccessesStatus))
                {
                    PluginContext.Log.Info("Revers redeem successfully completed!");
                    viewManager.ShowOkPopup("Info", "Revers redeem successfully completed!");
                }
                else
                    throw new PaymentActionFailedException($"Code: {response.Code}\nDescription: {response.Description}");
            }
        }

        public bool OnPreliminaryPaymentEditing(IOrder order, IPaymentItem paymentItem, IUser cashier, IOperationService operationService, IReceiptPrinter printer,
            IViewManager viewManager, IPaymentDataContext context)
        {
            return false;
        }

        /// <summary>
        /// This method receives no payment context, so there is no stored redeem data to reverse
        /// and it always fails.
        /// </summary>
        public void ReturnPaymentWithoutOrder(decimal sum, Guid? orderId, Guid paymentTypeId, IPointOfSale pointOfSale, IUser cashier,
            IReceiptPrinter printer, IViewManager viewManager)
        {
            throw new PaymentActionFailedException("Can't return payment without order!");
        }

        /// <summary>
        /// Does nothing, and CanPaySilently returns false.
        /// </summary>
        public void PaySilently(decimal sum, IOrder order,IPaymentItem paymentItem, Guid transactionId, IPointOfSale pointOfSale, IUser cashier,
            IReceiptPrinter printer, IPaymentDataContext context)
        {
            
        }

        public void EmergencyCancelPaymentSilently(decimal sum, Guid? orderId, Guid paymentTypeId, Guid transactionId, IPointOfSale pointOfSale,
            IUser cashier, IReceiptPrinter printer, IPaymentDataContext context)
        {
            
        }

        public bool CanPaySilently(decimal sum, Guid? orderId, Guid paymentTypeId, IPaymentDataContext context)
        {
            return false;
        }
    }
}
