namespace MelviVik.TALLALIN.Synchronisation.Base
{
    /// <summary>
    /// One task of FileTransfer's queue: the local path (or the process or command text), the
    /// remote path, what to do with them and how a command is run.
    /// </summary>
    class TransferInfo
    {
        public enum Direction
        {
            DownloadScp,
            UploadScp,
            Process,
            ProcessScp,
            GARRALIA270Stop,
            Copy,
            CopyScp,
            Command,
            CommandScp,
            SystemCommandScp
        }

        public TransferInfo(string localPath, string remotePath, int size, Direction direction, bool runInBackground, bool suppressLoggingOutput = false)
        {
            p_localPath = localPath;
            p_remotePath = remotePath;
            p_direction = direction;
            p_runInBackground = runInBackground;
            p_suppressLoggingOutput = suppressLoggingOutput;
        }

        public string p_localPath { get; }
        public string p_remotePath { get; }
        public Direction p_direction { get; }
        public bool p_runInBackground { get; }
        public bool p_suppressLoggingOutput { get; }
    }
}
