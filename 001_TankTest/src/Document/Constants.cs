/*
 * Holds two string constants used as template file attribute keys.
 */
namespace TankTest.Document
{
    public class Constants
    {
        public const string FILEATTRKEY_VERSION = "TankTestTemplateVersion";
        public const string FILEATTRKEY_LANG = "TankTestDocLang";


    }
}
