/*
 * Holds the local time, GlobalId and guest phone of a successful redeem; RedeemPoints stores it in
 * the payment's custom data, and ReturnPayment reads it back for ReverseRedeem.
 */
using System;

namespace Get.Plugins.STC.Qitaf.Model
{
    public class ReverseRedeemRequestParams
    {
        public ReverseRedeemRequestParams()
        {
        }

        public ReverseRedeemRequestParams(DateTime requestDate, string requestGlobalId,int guestPhone)
        {
            RequestDate = requestDate;
            RequestGlobalId = requestGlobalId;
            GuestPhone = guestPhone;
        }

        public DateTime RequestDate { get; set; }
        public int GuestPhone { get; set; }
        public string RequestGlobalId { get; set; }
    }
}
