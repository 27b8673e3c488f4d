namespace MelviVik.RAPSODY
{
    // Callbacks of GARRALIARapsodyCommunicationSSH: the box's select button, its console text and a
    // message for the user.
    public delegate void DelegateClickSelectButton();
    public delegate void DelegateUpdateMsgSSHConsole(string message);
    public delegate void DelegateShowMessageBox(string message);
}
