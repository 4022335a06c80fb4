/*
 * The kinds of message box, named by buttons or purpose.
 */
namespace SmartText.Design
{
    public enum MessageBoxType
    {
        ConfirmationWithYesNo,
        ConfirmationWithYesNoCancel,
        Information,
        Error,
        Warning
    }
}
