/*
 * Shows an info bar over the given window handle, unless the last one was shown less than five
 * minutes ago; clicking the bar closes it.
 */
using EvteTo.Horizon.Client.UI.Contracts;
using EvteTo.Horizon.Client.UI.Views;

namespace EvteTo.Horizon.Client.UI.Services;

public class InfoBarService : IInfoBarService
{
    private DateTime lastInfoBarTime;

    private bool displayedInfoBar;

    private void InfoBarClicked(object? sender, EventArgs e)
    {
        (sender as InfoBar)?.Close();
    }

    public void Show(nint hwnd, string content)
    {
        var now = DateTime.Now;
        // On the first call, the last time is set to now, so the span is zero, which is not above
        // 0, and the bar shows.
        if (!displayedInfoBar)
        {
            now = lastInfoBarTime = DateTime.Now;
            displayedInfoBar = true;
        }

        var time = now - lastInfoBarTime;
        //A negative span (the system date was set back) also lets the info bar show.
        if (time.TotalMinutes > 0 && time.TotalMinutes < 5)
        {
            return;
        }

        lastInfoBarTime = now;

        InfoBar.Show(hwnd,
                     content,
                     new InfoBarOptions
                     {
                         Location = InfoBarLocation.OwnerTopCenter, Click = InfoBarClicked
                     });
    }
}
