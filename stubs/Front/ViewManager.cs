// Stand-in for the POS front: the cashier's screen (dialogs and popups) and the payment data that the front keeps.
using System;
using System.Collections.Generic;
using System.Text.Json;
using Resto.Front.Api;
using Resto.Front.Api.Data.View;
using Resto.Front.Api.UI;

namespace Front
{
    /// <summary>Each dialog takes the cashier's next answer, in the order given; null is a cancelled dialog.</summary>
    public class ViewManager : IViewManager
    {
        private readonly Queue<IInputDialogResult?> _answers;

        public ViewManager(params IInputDialogResult?[] answers) => _answers = new Queue<IInputDialogResult?>(answers);

        public List<(string Title, string Message)> Popups { get; } = new();

        public IInputDialogResult? ShowInputDialog(string title, InputDialogTypes dialogTypes) => Ask(title);

        public IInputDialogResult? ShowExtendedInputDialog(string title, string subtitle, ExtendedInputDialogSettings settings) => Ask(title);

        public void ShowErrorPopup(string message) => ShowOkPopup("Error", message);

        public void ShowOkPopup(string title, string message)
        {
            Console.WriteLine($"Popup [{title}]: {message}");
            Popups.Add((title, message));
        }

        private IInputDialogResult? Ask(string prompt)
        {
            Console.WriteLine($"Dialog: {prompt}");
            return _answers.Dequeue();
        }
    }

    /// <summary>Keeps a payment's custom data serialized, as the front does between its pay and its return.</summary>
    public class PaymentDataContext : IPaymentDataContext
    {
        private string? _customData;

        public (string DocumentInfo, string GuestInfo)? InfoForReports { get; private set; }

        public void SetCustomData<T>(T data) => _customData = JsonSerializer.Serialize(data);

        public T? GetCustomData<T>() => _customData is null ? default : JsonSerializer.Deserialize<T>(_customData);

        public void SetInfoForReports(string documentInfo, string guestInfo) => InfoForReports = (documentInfo, guestInfo);
    }
}
