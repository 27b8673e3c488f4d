using Starksoft.Net.Ftp;
using Starksoft.Net.Proxy;

namespace MelviVik.Update
{
    /// <summary>
    /// A delegate type for hooking up ProgessBar notifications.
    /// </summary>
    /// <param name="min">Minimum value</param>
    /// <param name="max">Maximum value</param>
    /// <param name="value">Current value.</param> 
    public delegate void DelegateSetupProgressBar(int min, int max, int value);

    /// <summary>
    /// A delegate type for hooking up ProgessBar notifications.
    /// </summary>
    /// <param name="e">DownloadProgressChangedArgs that holds the values of the FTP event.</param>
    public delegate void DelegateUpdateProgressBar(DownloadProgressChangedArgs e);
}
