namespace TankTest.DAL
{
    /// <summary>
    /// Tells a data call whether to open, reuse or close the shared session around its work.
    /// </summary>
    public enum SessionAction
    {
        /// <summary>
        /// open the session
        /// </summary>
        Begin,

        /// <summary>
        /// open the session if not already open
        /// </summary>
        Continue,

        /// <summary>
        /// close the session
        /// </summary>
        End,

        /// <summary>
        /// open and close the session
        /// </summary>
        BeginAndEnd
    }
}
