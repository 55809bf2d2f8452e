// Stand-in for Microsoft.Windows.CsWin32 generated code (not served here): only the members this project calls, written from its callers.
using System.Runtime.InteropServices;
using Windows.Win32.Foundation;
using Windows.Win32.System.SystemInformation;
using Windows.Win32.UI.Input.KeyboardAndMouse;
using Windows.Win32.UI.WindowsAndMessaging;

namespace Windows.Win32
{
    public static unsafe class PInvoke
    {
        public const uint WM_HOTKEY = 0x0312;

        [DllImport("user32.dll")]
        public static extern int GetSystemMetrics(SYSTEM_METRICS_INDEX nIndex);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern BOOL RegisterHotKey(HWND hWnd, int id, HOT_KEY_MODIFIERS fsModifiers, uint vk);

        [DllImport("user32.dll", SetLastError = true)]
        public static extern BOOL UnregisterHotKey(HWND hWnd, int id);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern BOOL IsWow64Process(SafeHandle hProcess, ref BOOL Wow64Process);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern BOOL IsWow64Process2(SafeHandle hProcess, out ushort pProcessMachine, ushort* pNativeMachine);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern BOOL Wow64DisableWow64FsRedirection(ref void* OldValue);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern BOOL Wow64RevertWow64FsRedirection(void* OlValue);

        [DllImport("kernel32.dll", EntryPoint = "GetComputerNameExW", SetLastError = true)]
        public static extern BOOL GetComputerNameEx(COMPUTER_NAME_FORMAT NameType, PWSTR lpBuffer, ref uint nSize);
    }
}

namespace Windows.Win32.UI.WindowsAndMessaging
{
    public enum SYSTEM_METRICS_INDEX
    {
        SM_CXSMICON = 49,
    }
}

namespace Windows.Win32.UI.Input.KeyboardAndMouse
{
    /// <summary>
    /// This stub defines no flags, whereas the generated enum names MOD_ALT, MOD_CONTROL,
    /// MOD_SHIFT, MOD_WIN and MOD_NOREPEAT, so values reach it here only by cast.
    /// </summary>
    [Flags]
    public enum HOT_KEY_MODIFIERS : uint
    {
    }
}

namespace Windows.Win32.System.SystemInformation
{
    public enum COMPUTER_NAME_FORMAT
    {
        ComputerNameDnsFullyQualified = 3,
    }
}
