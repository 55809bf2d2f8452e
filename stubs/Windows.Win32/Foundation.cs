// Stand-in for Microsoft.Windows.CsWin32 generated code (not served here): only the members this project calls, written from its callers.
namespace Windows.Win32.Foundation;

public readonly struct HWND
{
    public readonly nint Value;

    public HWND(nint value) => Value = value;

    public static explicit operator HWND(nint value) => new(value);

    public static implicit operator nint(HWND value) => value.Value;
}

public readonly struct BOOL
{
    private readonly int value;

    public BOOL(bool value) => this.value = value ? 1 : 0;

    public static implicit operator bool(BOOL value) => value.value != 0;

    public static implicit operator BOOL(bool value) => new(value);
}

public readonly unsafe struct PWSTR
{
    public readonly char* Value;

    public PWSTR(char* value) => Value = value;

    public override string ToString() => Value == null ? null : new string(Value);
}
