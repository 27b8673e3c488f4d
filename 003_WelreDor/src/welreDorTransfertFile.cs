using System;

namespace WelreDor
{
    /// <summary>
    /// Declares a void callback receiving a file number, total file count and file name.
    /// </summary>
    public delegate void welreDorTransfertFile(Int32 fileNum, Int32 NbfileTotal, string fileName);
}
