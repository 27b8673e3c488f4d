/*
 * Looks up translated strings through one ResourceManager created on first use. Each static
 * property fetches its string by a key spelled the same as the property's name.
 */
using System.Resources;

namespace TankTest.BAL.Translation
{
    /// <summary>
    /// The translated texts (Labels.resx) in the current UI culture.
    /// </summary>
    public class Labels
    {
        private static ResourceManager resourceMan;

        public static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    // The base name must match the namespace-qualified name of the embedded Labels
                    // resources, or every lookup fails.
                    resourceMan = new ResourceManager("TankTest.BAL.Translation.Labels", typeof(Labels).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// GetString without a culture resolves against the calling thread's CurrentUICulture at
        /// each read, so a culture changed at run time shows on the next access; a key that is not
        /// found returns null.
        /// </summary>
        public static string Templates_MigratedErrMsg { get { return ResourceManager.GetString("Templates_MigratedErrMsg"); } }
        public static string Templates_MigratedErrCaption { get { return ResourceManager.GetString("Templates_MigratedErrCaption"); } }
        public static string Templates_MigratedMsg { get { return ResourceManager.GetString("Templates_MigratedMsg"); } }
        public static string Templates_MigratedCaption { get { return ResourceManager.GetString("Templates_MigratedCaption"); } }
        public static string Report_Chart_Series_Time { get { return ResourceManager.GetString("Report_Chart_Series_Time"); } }
        public static string GridCaption_Measurements { get { return ResourceManager.GetString("GridCaption_Measurements"); } }
        public static string GridCaption_References { get { return ResourceManager.GetString("GridCaption_References"); } }
    }
}
