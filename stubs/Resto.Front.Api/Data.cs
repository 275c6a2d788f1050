// Stand-in for the POS front's plug-in API (Resto.Front.Api): the front's data, only what the plug-in uses.
using System;
using System.Collections.Generic;
using Resto.Front.Api.Data.Orders;

namespace Resto.Front.Api.Data.Orders
{
    public interface IOrder
    {
        Guid Id { get; }
        IReadOnlyDictionary<string, string> ExternalData { get; }
    }
}

namespace Resto.Front.Api.Data.Payments
{
    public interface IPaymentItem
    {
    }
}

namespace Resto.Front.Api.Data.Organization
{
    public interface IPointOfSale
    {
    }
}

namespace Resto.Front.Api.Data.Security
{
    public interface IUser
    {
    }

    public interface ICredentials
    {
    }
}

namespace Resto.Front.Api.Extensions
{
    public static class OrderExtensions
    {
        /// <summary>The value that AddOrderExternalData stored on the order under the key, or null.</summary>
        public static string? TryGetOrderExternalDataByKey(this IOrder order, string key) =>
            order.ExternalData.TryGetValue(key, out var value) ? value : null;
    }
}
