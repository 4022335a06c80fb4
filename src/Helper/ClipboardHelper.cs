/*
 * Puts a string on the WPF clipboard as text.
 */
using System.Windows;

namespace SmartText.Helper
{
    public static class ClipboardHelper
    {
        public static void SetClipboardText(string text)
        {
            Clipboard.SetText(text);
        }
    }
}
