using System.Resources;

namespace TankTest.BAL.ReportGenerator
{
    /// <summary>
    /// The Word templates built into the program (TestResultTemplates.resx): each entry is the
    /// bytes of a .docx.
    /// </summary>
    public class TestResultTemplates
    {
        private static ResourceManager resourceMan;

        public static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("TankTest.BAL.ReportGenerator.TestResultTemplates", typeof(TestResultTemplates).Assembly);
                }
                return resourceMan;
            }
        }
    }
}
