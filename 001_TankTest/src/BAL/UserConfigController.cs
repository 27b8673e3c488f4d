/*
 * Loads the user configuration through UserConfigProxy and saves defaults when none is stored. The
 * defaults are culture en-US, the current Windows domain and user, and NextReportNum -1.
 */
using System;
using TankTest.Common;
using System.Data;
using TankTest.DAL;
using TankTest.Common.Interfaces;
using System.Windows.Forms;

namespace TankTest.BAL
{
    public class UserConfigController
    {
        public static IUserConfig GetData()
        {
            IUserConfig userConfig = new UserConfig();

            // This replaces the object created above, so a null from the proxy is what selects the
            // default path.
            userConfig = UserConfigProxy.GetData();

            if (userConfig == null)
            {
                userConfig = GetDefault();

                Save(userConfig);
            }
            else
            {
                // A stored config without a culture gets "en", not the default "en-US".
                if (userConfig.UICulture == null)
                {
                    userConfig.UICulture = "en";
                }
            }

            return userConfig;
        }

        public static void Save(IUserConfig userConfig)
        {
            UserConfigProxy.Save(userConfig);
        }

        public static IUserConfig GetDefault()
        {
            UserConfig userConfig = new UserConfig();

            userConfig.UICulture = "en-US";

            userConfig.WindowsDomain = System.Environment.UserDomainName;
            userConfig.WindowsUser = System.Environment.UserName;
            // ReportController.GetNextReportNum overrides the stored count only for values of 0 or
            // more, so -1 means no override.
            userConfig.NextReportNum = -1;

            return userConfig;
        }
    }
}
