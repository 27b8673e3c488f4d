using System;

namespace WelreDor
{
    /// <summary>
    /// Declares a void callback receiving transferred bytes, total bytes and a message string.
    /// </summary>
    public delegate void welreDorTransfertProgress(Int32 transferredBytes, Int32 totalBytes, string msg);
}
