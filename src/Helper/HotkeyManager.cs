using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;

namespace SmartText.Helper
{
    /// <summary>
    /// Registers global hotkeys such as "Ctrl+Shift+R" on a window with Win32 RegisterHotKey and
    /// reports each press through HotkeyPressed.
    /// </summary>
    public static class HotkeyManager
    {
        private const int WM_HOTKEY = 0x0312;
        private const uint MOD_ALT = 0x0001;
        private const uint MOD_CONTROL = 0x0002;
        private const uint MOD_SHIFT = 0x0004;

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool UnregisterHotKey(IntPtr hWnd, int id);

        /// <summary>
        /// Each registered hotkey text with its own id.
        /// </summary>
        private static readonly Dictionary<string, int> registeredHotkeys = new();
        private static int nextId = 1;

        /// <summary>
        /// Raised with the text of the hotkey that was pressed.
        /// </summary>
        public static event Action<string> HotkeyPressed;

        /// <summary>
        /// The source names what the hotkey is for; the press is reported by its text.
        /// </summary>
        public static void RegisterHotkey(Window window, string hotkey, object source)
        {
            if (registeredHotkeys.ContainsKey(hotkey) || !TryParseHotkey(hotkey, out uint modifiers, out uint virtualKey))
                return;

            int id = nextId++;
            if (RegisterHotKey(new WindowInteropHelper(window).EnsureHandle(), id, modifiers, virtualKey))
                registeredHotkeys[hotkey] = id;
        }

        public static void UnregisterHotkey(Window window, string hotkey)
        {
            if (registeredHotkeys.Remove(hotkey, out int id))
                UnregisterHotKey(new WindowInteropHelper(window).Handle, id);
        }

        public static void UnregisterHotkeys(Window window)
        {
            foreach (string hotkey in registeredHotkeys.Keys.ToList())
                UnregisterHotkey(window, hotkey);
        }

        public static void ListenForHotkeys(Window window)
        {
            HwndSource.FromHwnd(new WindowInteropHelper(window).EnsureHandle()).AddHook(WndProc);
        }

        private static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_HOTKEY)
            {
                string hotkey = registeredHotkeys.FirstOrDefault(h => h.Value == wParam.ToInt32()).Key;
                if (hotkey != null)
                {
                    HotkeyPressed?.Invoke(hotkey);
                    handled = true;
                }
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Reads Ctrl, Shift and Alt and exactly one WPF Key name, joined by "+".
        /// </summary>
        private static bool TryParseHotkey(string hotkey, out uint modifiers, out uint virtualKey)
        {
            modifiers = 0;
            virtualKey = 0;
            if (string.IsNullOrWhiteSpace(hotkey))
                return false;

            foreach (string part in hotkey.Split('+'))
            {
                switch (part.Trim())
                {
                    case "Ctrl": modifiers |= MOD_CONTROL; break;
                    case "Shift": modifiers |= MOD_SHIFT; break;
                    case "Alt": modifiers |= MOD_ALT; break;
                    default:
                        if (virtualKey != 0 || !Enum.TryParse(part.Trim(), out Key key))
                            return false;
                        virtualKey = (uint)KeyInterop.VirtualKeyFromKey(key);
                        if (virtualKey == 0)
                            return false;
                        break;
                }
            }
            return virtualKey != 0;
        }
    }
}
