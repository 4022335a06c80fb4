/*
 * The icons a message box can show. AppCommon.ShowMessage takes one of them.
 */
namespace SmartText.Views
{
    public enum MessageBoxImage
    {
        None,
        Question,
        Information,
        Error,
        Warning
    }
}
