// Stand-in for the POS front's plug-in API (Resto.Front.Api): the dialogs and popups, only what the plug-in uses.
using Resto.Front.Api.Data.View;

namespace Resto.Front.Api.Data.View
{
    public enum InputDialogTypes
    {
        Number
    }

    /// <summary>The cashier's answer to a dialog; a cancelled dialog gives null.</summary>
    public interface IInputDialogResult
    {
    }

    public class NumberInputDialogResult : IInputDialogResult
    {
        public NumberInputDialogResult(int number) => Number = number;

        public int Number { get; }
    }

    public class StringInputDialogResult : IInputDialogResult
    {
        public StringInputDialogResult(string result) => Result = result;

        public string Result { get; }
    }

    public class BarcodeInputDialogResult : IInputDialogResult
    {
        public BarcodeInputDialogResult(string barcode) => Barcode = barcode;

        public string Barcode { get; }
    }

    public class ExtendedInputDialogSettings
    {
        public bool EnableNumericString { get; set; }
        public bool EnableBarcode { get; set; }
        public string? TabTitleNumericString { get; set; }
    }
}

namespace Resto.Front.Api.UI
{
    public interface IViewManager
    {
        IInputDialogResult? ShowInputDialog(string title, InputDialogTypes dialogTypes);
        IInputDialogResult? ShowExtendedInputDialog(string title, string subtitle, ExtendedInputDialogSettings settings);
        void ShowErrorPopup(string message);
        void ShowOkPopup(string title, string message);
    }
}
