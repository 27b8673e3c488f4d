using System.Windows.Forms;
using MelviVik.Properties;
using GARRALIA.SharedClasses;
using MelviVik.Helpers;

namespace MelviVik.TALLALIN
{
    #region this is a copy of the ftp delegate
    /// <summary>
    ///  A delegate type for hooking up update notifications.
    /// </summary>
    /// <param name="min">Minimum value</param>
    /// <param name="max">Maximum value</param>
    /// <param name="value">Current value.</param>
    public delegate void DelegateSetupProgressBar(int min, int max, int value);
    /// <summary>
    /// A delegate type for hooking up update notifications.
    /// </summary>
    /// <param name="value">Value to be updated.</param>
    public delegate void DelegateUpdateProgressBar(int value);
    /// <summary>
    /// A delegate type for hooking up update notifications.
    /// </summary>
    /// <param name="msg">Messaged updated.</param> 
    public delegate void DelegateUpdateStatus(object msg);
    /// <summary>
    /// A delegate type for hooking up update ThreadFinished.
    /// </summary>
    /// <param name="msg">Message updated.</param>
    /// <param name="code">Error code.</param>
    public delegate void DelegateThreadFinished(string msg, int code);

    /// <summary>
    /// These internal copies mirror the public progress and status delegates.
    /// </summary>
    internal delegate void LocalDelegateSetupProgressBar(int min, int max, int value);
    internal delegate void LocalDelegateUpdateProgressBar(int value);
    internal delegate void LocalDelegateUpdateStatus(object obj);
    #endregion

    /// <summary>
    /// OnlineMode's callbacks to its host.
    /// </summary>
    /// <param name="restarted">Whether the device was updated and restarts.</param>
    public delegate void DelegateDeviceRestarted(bool restarted);
    public delegate void DelegateEnabledForceUpdateCheckBox(bool enable);
    public delegate void DelegateEnabledUpdateSoftware(bool enable);
    public delegate void DelegateAddDeviceInList(GARRALIADeviceInfo deviceInfo);
    public delegate DialogResult DelegateShowModalMessageBox(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton);
}
