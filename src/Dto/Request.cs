/*
 * Defines the JSON bodies that ApiClient sends; Newtonsoft.Json writes each property under its
 * JsonProperty name. Every request carries the phone as Msisdn, branch and terminal IDs read from
 * settings at construction, and a RequestDate. A redeem adds PIN and Amount, and a reversal adds
 * the ID and date of the redeem it undoes.
 */
using System;

using Newtonsoft.Json;

namespace Get.Plugins.STC.Qitaf.Dto
{
    public class BaseRequest : IRequest
    {
        /// <summary>
        /// Takes the timestamp from the caller so RedeemPoints can store the exact value it sent.
        /// </summary>
        public BaseRequest(int phone, DateTime requestDate)
        {
            Msisdn = phone;
            BranchId = Properties.Settings.Default.BranchId;
            TerminalId = Properties.Settings.Default.TerminalId;
            RequestDate = requestDate;
        }

        /// <summary>
        /// Stamps the current local time; OTP and reversal requests use this constructor.
        /// </summary>
        public BaseRequest(int phone)
        {
            Msisdn = phone;
            BranchId = Properties.Settings.Default.BranchId;
            TerminalId = Properties.Settings.Default.TerminalId;
            RequestDate = DateTime.Now;
        }

        [JsonProperty("Msisdn")]
        public int Msisdn { get; set; }

        [JsonProperty("BranchId")]
        public string BranchId { get; set; }

        [JsonProperty("TerminalId")]
        public string TerminalId { get; set; }

        [JsonProperty("RequestDate")]
        public DateTime RequestDate { get; set; }
    }

    public class RedeemPointsRequest : BaseRequest
    {
        public RedeemPointsRequest(int phone, DateTime requestDateTime, int pin, int amount) : base(phone,requestDateTime)
        {
            Pin = pin;
            Amount = amount;
        }
        [JsonProperty("PIN")]
        public int Pin { get; set; }
        /// <summary>
        /// An integer count of hundredths of the payment sum, as computed in Pay; a sum of 12.50 is
        /// sent as 1250.
        /// </summary>
        [JsonProperty("Amount")]
        public int Amount { get; set; }
    }

    public class ReversRedeemRequest : BaseRequest
    {
        public ReversRedeemRequest(int phone, string refRequestId, DateTime refRequestDate) : base(phone)
        {
            RefRequestId = refRequestId;
            RefRequestDate = refRequestDate;
        }

        [JsonProperty("RefRequestId")]
        public string RefRequestId { get; set; }

        [JsonProperty("RefRequestDate")]
        public DateTime RefRequestDate { get; set; }
    }
}
