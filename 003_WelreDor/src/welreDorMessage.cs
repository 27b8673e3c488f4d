using GARRALIA.SharedClasses.Enums;

namespace WelreDor
{
    /// <summary>
    /// Declares a void message callback whose log level defaults to LogInfo when omitted.
    /// </summary>
    public delegate void welreDorMessage(string message, LogLevel loglevel = LogLevel.LogInfo);

}
