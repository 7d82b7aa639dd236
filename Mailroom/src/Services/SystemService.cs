/*
 * Opens a URL through the operating system shell, which passes it to the default handler.
 */
using System.Diagnostics;
using Mailroom.Contracts.Services;

namespace Mailroom.Services
{
    public class SystemService : ISystemService
    {

        public SystemService()
        {
        }

        public void OpenInWebBrowser(string url)
        {
            // UseShellExecute lets Process.Start open a URL instead of looking for an executable
            // with that name.
            ProcessStartInfo psi = new ProcessStartInfo
            {
                FileName = url,
                UseShellExecute = true
            };
            Process.Start(psi);
        }
    }
}
