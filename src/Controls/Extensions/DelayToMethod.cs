namespace EvteTo.Horizon.Client.Controls.Extensions;

/// <summary>How long the user postpones the plug-in installation dialog.</summary>
public enum DelayToMethod
{
    JustThisTime,
    OneWeek,
}
