// Stand-in for the POS front: its log, operation service, orders and users, as the plug-in API reaches them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using Resto.Front.Api;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Exceptions;

namespace Front
{
    public class ConsoleLog : ILog
    {
        public void Info(string message) => Write("INFO", message);
        public void Warn(string message) => Write("WARN", message);
        public void Error(string message) => Write("ERROR", message);
        public void Error(string message, Exception exception) => Write("ERROR", $"{message}: {exception}");

        private static void Write(string level, string message) => Console.WriteLine($"{DateTime.Now:HH:mm:ss.fff} {level} {message}");
    }

    public record User(string Name, string Pin) : IUser;

    /// <summary>Issued to a user who signs in with a PIN.</summary>
    public record Credentials(User User) : ICredentials;

    public class Order : IOrder
    {
        internal readonly Dictionary<string, string> Data = new();

        public Guid Id { get; } = Guid.NewGuid();
        public IReadOnlyDictionary<string, string> ExternalData => Data;
    }

    public class OperationService : IOperationService
    {
        private readonly List<User> _users;
        private readonly HashSet<ICredentials> _issuedCredentials = new();
        private readonly Dictionary<Guid, Order> _orders = new();

        public OperationService(IEnumerable<User> users) => _users = users.ToList();

        public Dictionary<string, IPaymentProcessor> PaymentSystems { get; } = new();
        public List<(string Message, string Title)> Notifications { get; } = new();

        public Order CreateOrder()
        {
            var order = new Order();
            _orders.Add(order.Id, order);
            return order;
        }

        public ICredentials AuthenticateByPin(string pin)
        {
            var user = _users.FirstOrDefault(u => u.Pin == pin) ?? throw new AuthenticationException("No user has this PIN.");
            var credentials = new Credentials(user);
            _issuedCredentials.Add(credentials);
            return credentials;
        }

        public void AddOrderExternalData(string key, string value, bool isPublic, IOrder order, ICredentials credentials)
        {
            if (!_issuedCredentials.Contains(credentials))
                throw new AuthenticationException("These credentials were not issued by this front.");
            _orders[order.Id].Data[key] = value;
        }

        public IOrder GetOrderById(Guid orderId) => _orders[orderId];

        public IDisposable RegisterPaymentSystem(IPaymentProcessor paymentProcessor, bool canProcessConcurrently)
        {
            PaymentSystems.Add(paymentProcessor.PaymentSystemKey, paymentProcessor);
            return Disposable.Create(() => PaymentSystems.Remove(paymentProcessor.PaymentSystemKey));
        }

        public void AddNotificationMessage(string message, string title)
        {
            Console.WriteLine($"Notification [{title}]: {message}");
            Notifications.Add((message, title));
        }
    }
}
