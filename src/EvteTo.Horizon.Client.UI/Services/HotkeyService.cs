/*
 * Reads hotkey settings from group policy once, at construction, and turns them into key codes for
 * two paths. Display switch and ungrab are hooked per session. They are stored in a dictionary
 * keyed by key and modifier, and HotKeyPressed runs the matching action when a session reports a
 * hotkey. Grab desktop is a system-wide hotkey registered with Win32 RegisterHotKey on a window
 * handle. A WindowProc hook handles it by matching the WM_HOTKEY message against the configured
 * letter and modifiers. A session hotkey is wired only when both its key and its modifier came out
 * nonzero.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using Microsoft.Extensions.Logging;
using EvteTo.Horizon.Client.Contracts;
using EvteTo.Horizon.Client.Contracts.Preferences;
using EvteTo.Horizon.Client.Infra;
using Windows.Win32;
using Windows.Win32.Foundation;
using Windows.Win32.UI.Input.KeyboardAndMouse;

namespace EvteTo.Horizon.Client.UI.Services;

/// <summary>
/// Value pair of key code and modifier flags, used as the dictionary key for session hotkeys.
/// </summary>
internal struct HotKey
{
    public uint Key;
    public uint Modifier;

    public override bool Equals(object? obj)
    {
        // Only another HotKey of exactly this type can compare equal; null or any other type gives
        // false.
        if (obj == null || !GetType().Equals(obj.GetType()))
        {
            return false;
        }

        var hotkey = (HotKey)obj;

        return Key == hotkey.Key &&
               Modifier == hotkey.Modifier;
    }

    public override int GetHashCode()
    {
        // Example: Key 0x70 and Modifier 2 give (0x70 << 2) ^ 2 = 448 ^ 2 = 450. Different pairs
        // can share a hash, and Equals then decides.
        return ((int)Key << 2) ^ (int)Modifier;
    }
}

public class HotkeyService : IHotKeyService
{
    private readonly ILogger logger;

    private Dictionary<HotKey, Action<ISession>> hotkeyActions = new();
    private readonly IServerService serverService;

    /// <summary>
    /// The ID for the grab desktop hotkey.
    /// </summary>
    private const int GRAB_DESKTOP_HOTKEY_ID = 4080;

    private readonly uint displaySwitchFunctionKey;
    private readonly uint displaySwitchModifierKey;
    private readonly uint grabDesktopModifier;
    private readonly uint grabDesktopVirtualKey;
    private readonly IGroupPolicies groupPolicies;
    private readonly uint secondUngrabDesktopModifierKey;
    private readonly uint ungrabDesktopFunctionKey;
    private readonly uint ungrabDesktopModifierKey;

    public HotkeyService(IGroupPolicies groupPolicies, IServerService serverService,
                         ILogger logger)
    {
        this.groupPolicies = groupPolicies;
        this.serverService = serverService;
        this.logger = logger;

        //Display switch.
        displaySwitchFunctionKey = StringToMKSKey(groupPolicies.DisplaySwitchFunctionKey);
        displaySwitchModifierKey = StringToMKSKey(groupPolicies.DisplaySwitchModifierKey);
        // If either policy value is missing or unknown, no display switch action is stored, and
        // RegisterDesktopHotKeys skips it under the same condition.
        if (displaySwitchFunctionKey != 0 && displaySwitchModifierKey != 0)
        {
            hotkeyActions[new HotKey {Key = displaySwitchFunctionKey, Modifier = displaySwitchModifierKey}] =
                o => LaunchDisplaySwitch(o);
        }

        //Ungrab
        ungrabDesktopModifierKey = StringToMKSKey(groupPolicies.UngrabDesktopModifierKey);
        secondUngrabDesktopModifierKey = StringToMKSKey(groupPolicies.SecondUngrabDesktopModifierKey);
        ungrabDesktopFunctionKey = StringToMKSKey(groupPolicies.UngrabDesktopFunctionKey);
        if (ungrabDesktopModifierKey != 0 && ungrabDesktopFunctionKey != 0)
        {
            var hotKey = new HotKey
                         {
                             Key = ungrabDesktopFunctionKey,
                             Modifier = ungrabDesktopModifierKey | secondUngrabDesktopModifierKey
                         };
            hotkeyActions[hotKey] = UngrabDesktop;
        }

        //Grab
        grabDesktopModifier = StringToMKSKey(groupPolicies.GrabDesktopModifierKey) |
                              StringToMKSKey(groupPolicies.SecondGrabDesktopModifierKey);
        grabDesktopVirtualKey = LetterKeyToVirtualKey(groupPolicies.GrabDesktopFunctionKey);
    }

    #region IHotkeyService Members

    public unsafe void RegisterDesktopHotKeys(ISession session)
    {
        // These conditions match those in the constructor, so each combination hooked on the
        // session has an action in the dictionary.
        if (displaySwitchFunctionKey != 0 && displaySwitchModifierKey != 0)
        {
            session.AddHookedHotKey(displaySwitchFunctionKey, displaySwitchModifierKey);
        }

        if (ungrabDesktopModifierKey != 0 && ungrabDesktopFunctionKey != 0)
        {
            session.AddHookedHotKey(ungrabDesktopFunctionKey,
                                    ungrabDesktopModifierKey | secondUngrabDesktopModifierKey);
        }
    }

    public void RegisterGrabDesktopHotKey(nint windowPtr)
    {
        unsafe
        {
            // The flag values 1, 2 and 4 produced by StringToMKSKey match the Win32 MOD_ALT,
            // MOD_CONTROL and MOD_SHIFT bits, which is what makes this cast valid.
            if (!PInvoke.RegisterHotKey((HWND)windowPtr,
                                        GRAB_DESKTOP_HOTKEY_ID,
                                        (HOT_KEY_MODIFIERS)grabDesktopModifier,
                                        grabDesktopVirtualKey))
            {
                logger.For(nameof(RegisterGrabDesktopHotKey))
                      .Error("Failed to register hotkey, modifer(s):{modifier}. letter:{letter}.",
                             grabDesktopModifier,
                             grabDesktopVirtualKey);
                // On failure no hook is added, so WM_HOTKEY handling only exists for a hotkey that
                // was actually registered.
                return;
            }

            //If hotkey registration succeeded, windows with hotkeys will need to process WM_HOTKEY messages.
            logger.For(nameof(RegisterGrabDesktopHotKey))
                  .Debug("Register hotkey succeeded: modifer(s):{modifier}. letter:{letter}.",
                         grabDesktopModifier,
                         grabDesktopVirtualKey);
            HwndSource.FromHwnd(windowPtr).AddHook(WindowProc);
        }
    }

    public void UnregisterGrabDesktopHotKey(nint windowPtr)
    {
        // The result of UnregisterHotKey is not checked, and the hook is removed only if the
        // handle still maps to an HwndSource.
        PInvoke.UnregisterHotKey((HWND)windowPtr, GRAB_DESKTOP_HOTKEY_ID);
        HwndSource.FromHwnd(windowPtr)?.RemoveHook(WindowProc);
    }

    private nint WindowProc(nint hwnd, int msg, nint wParam, nint lParam, ref bool handled)
    {
        if (msg != PInvoke.WM_HOTKEY)
        {
            // Other messages return zero with handled left false, so WPF's normal processing
            // continues.
            return IntPtr.Zero;
        }

        logger.For(nameof(WindowProc))
              .Trace("Received message WM_HOTKEY: lParam={lParam}, wParam={wParam}", lParam, wParam);

        /*
         * UINT modifiers = LOWORD(lParam);
         * UINT key = HIWORD(lParam);
         */
        var lParamAux = lParam.ToInt32();
        var key = lParamAux >> 16;
        var modifiers = lParamAux & 0xffff;

        /*
         * When a WM_HOTKEY message is received, the LParam only contains `modifiers` and `virtual key`,
         * other parameters associated with the hotkey (not just modifiers and vk) are not available to the recipient window.
         */
        if (modifiers == grabDesktopModifier && key == grabDesktopVirtualKey)
        {
            serverService.GrabLastLaunchedDesktop();
        }

        return IntPtr.Zero;
    }

    public void HotKeyPressed(object sender, uint key, uint modifier)
    {
        // Linear search over the stored actions. With no match, FirstOrDefault yields a default
        // pair whose Value is null, so nothing is invoked; a sender that is not an ISession is
        // passed as null.
        hotkeyActions.FirstOrDefault(s =>
                                     {
                                         var hotkey = s.Key;
                                         return hotkey.Equals(new HotKey {Key = key, Modifier = modifier});
                                     })
                    .Value?.Invoke(sender as ISession);
    }

    #endregion

    private unsafe bool IsCurrentProcessWow64()
    {
        BOOL isWow64 = false;

        // On Windows 10 and later, IsWow64Process2 reports a nonzero process machine when the
        // process runs under WOW64; older systems use IsWow64Process. A failed call is logged and
        // false is returned, so redirection is left untouched.
        if (OperatingSystem.IsWindowsVersionAtLeast(10, 0, 0, 0))
        {
            if (PInvoke.IsWow64Process2(Process.GetCurrentProcess().SafeHandle, out ushort processMachine, null))
            {
                if (processMachine != 0)
                {
                    isWow64 = true;
                }
            }
            else
            {
                logger.For(nameof(IsCurrentProcessWow64))
                      .Error("Failed to check whether or not current process is running under Wow64 by IsWow64Process2: {errorCode}",
                             Marshal.GetLastWin32Error());
            }
        }
        else
        {
            if (!PInvoke.IsWow64Process(Process.GetCurrentProcess().SafeHandle, ref isWow64))
            {
                logger.For(nameof(IsCurrentProcessWow64))
                      .Error("Failed to check whether or not current process is running under Wow64 by IsWow64Process: {errorCode}",
                             Marshal.GetLastWin32Error());
            }
        }

        return isWow64;
    }

    private unsafe void LaunchDisplaySwitch(ISession session)
    {
        /*
         * See KB2264080 for an explanation of WOW64 redirection.
         *
         * We ran into this issue while running 32-bit horizon client on
         * 64-bit Windows.  System32 is already the 64-bit directory, so
         * it will not redirect anywhere when running in 64-bit mode.
         * It contains DisplaySwitch.exe, so pass that name.  For the
         * 32-bit program, calls for the System32 directory redirect to
         * the SysWOW64 directory.
         */
        void* oldValue = null;
        // Becomes true only when redirection was actually disabled, which is the one case where
        // the finally block must revert it.
        var hasReverted = false;

        if (IsCurrentProcessWow64())
        {
            if (PInvoke.Wow64DisableWow64FsRedirection(ref oldValue))
            {
                hasReverted = true;
            }
            else
            {
                logger.For(nameof(LaunchDisplaySwitch))
                      .Error("Failed to disable the wow64 file path redirection: {errorCode}",
                             Marshal.GetLastWin32Error());
            }
        }

        // SystemDirectory is the System32 path, which a 32-bit process only reaches unredirected
        // because of the step above.
        string path = System.Environment.SystemDirectory + @"\DisplaySwitch.exe";

        try
        {
            Process.Start(path);
        }
        catch (Exception ex)
        {
            logger.For(nameof(LaunchDisplaySwitch))
                  .Exception(ex, "Failed to execute the exe file:");
        }
        finally
        {
            // Reverting with the saved value restores redirection for this thread whether
            // Process.Start succeeded or threw.
            if (hasReverted && !PInvoke.Wow64RevertWow64FsRedirection(oldValue))
            {
                logger.For(nameof(LaunchDisplaySwitch))
                      .Error("Failed to revert the wow64 file path redirection: {errorCode}",
                             Marshal.GetLastWin32Error());
            }
        }
    }

    private void UngrabDesktop(ISession session)
    {
        session.RequestUngrab();

        // Minimizing happens only for a fullscreen session when the policy is explicitly true;
        // null or false leaves the window as it is.
        if (session.IsFullscreen)
        {
            if (groupPolicies.MinimizeToTaskBar == true)
            {
                session.Minimize();
            }
        }
    }

    private static uint StringToMKSKey(string? key)
    {
        // Matching ignores case. Modifier names become the flags 1, 2 and 4, "alt + ctrl" becomes
        // 3, and F1 to F12 become their virtual key codes.
        switch (key?.ToLower())
        {
            case "alt":
                return 1u;
            case "ctrl":
                return 2u;
            case "shift":
                return 4u;
            case "alt + ctrl":
                return 1u | 2u;
            case "f1":
                return (uint)KeyInterop.VirtualKeyFromKey(Key.F1);
            case "f2":
                return (uint)KeyInterop.VirtualKeyFromKey(Key.F2);
            case "f3":
                return (uint)KeyInterop.VirtualKeyFromKey(Key.F3);
            case "f4":
                return (uint)KeyInterop.VirtualKeyFromKey(Key.F4);
            case "f5":
                return (uint)KeyInterop.VirtualKeyFromKey(Key.F5);
            case "f6":
                return (uint)KeyInterop.VirtualKeyFromKey(Key.F6);
            case "f7":
                return (uint)KeyInterop.VirtualKeyFromKey(Key.F7);
            case "f8":
                return (uint)KeyInterop.VirtualKeyFromKey(Key.F8);
            case "f9":
                return (uint)KeyInterop.VirtualKeyFromKey(Key.F9);
            case "f10":
                return (uint)KeyInterop.VirtualKeyFromKey(Key.F10);
            case "f11":
                return (uint)KeyInterop.VirtualKeyFromKey(Key.F11);
            case "f12":
                return (uint)KeyInterop.VirtualKeyFromKey(Key.F12);
        }

        // Null and unrecognized text map to Key.None, which gives 0, the value the constructor's
        // nonzero checks treat as not configured.
        return (uint)KeyInterop.VirtualKeyFromKey(Key.None);
    }

    private static uint LetterKeyToVirtualKey(string? letterKey)
    {
        // TryParse also accepts names of non-letter keys, so the range check limits the result to
        // A through Z. For example, "g" parses to Key.G and returns its virtual key; "F5" or an
        // empty value returns 0.
        if (!Enum.TryParse<Key>(letterKey?.ToUpper(), true, out var key) || key < Key.A || key > Key.Z)
        {
            return 0;
        }

        return (uint)KeyInterop.VirtualKeyFromKey(key);
    }
}
