using System.Security.Cryptography.X509Certificates;

namespace EvteTo.Horizon.Client.UI.Controls;

public static class X509CertificateControl
{
    // Shows the Windows certificate dialog for the server's certificate (its chain is on the dialog's path page).
    public static void ShowCertificateDialog(X509Certificate2Collection certificates, IntPtr hwnd)
    {
        if (certificates?.Count > 0)
        {
            X509Certificate2UI.DisplayCertificate(certificates[0], hwnd);
        }
    }
}
