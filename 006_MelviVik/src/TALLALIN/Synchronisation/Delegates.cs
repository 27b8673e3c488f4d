namespace MelviVik.TALLALIN.Synchronisation
{
    /// <summary>
    /// Delegates TransferForm hands to its worker thread. The parameterless DelegateThreadFinished
    /// here is the one TransferForm and FileTransfer use (MelviVik.TALLALIN has another one with a
    /// message and a code).
    /// </summary>
    public delegate void DelegateStatusBarText(string s);
    public delegate void DelegateProcessInfo(string s);
    public delegate void DelegateThreadFinished();
}
