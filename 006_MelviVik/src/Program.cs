/*
 * Starts the desktop application. It refuses a second running instance, sets the shared culture
 * and prepares the dynamic update folder. It then wires the singleton logger to debug, file and
 * splash observers and checks the software licence before opening MainForm. When the licence
 * dialog is cancelled, or a re-check still finds no active licence, the logger is terminated and
 * the app exits. Any exception raised in Main's body ends up as a message box.
 */
using MelviVik.Base_Classes;
using MelviVik.Business;
using MelviVik.License;
using MelviVik.Properties;
using System;
using System.IO;
using System.Reflection;
using System.Security.Permissions;
using System.Threading;
using System.Windows.Forms;
using GARRALIA.SharedClasses.Enums;
using SingletonLogger.Logger;
using Environment = System.Environment;

namespace MelviVik
{
    static class Program
    {
        /// <summary>
        /// Named mutex requested with initial ownership when the class is first used. If another
        /// process already holds a mutex of this name, this one is not granted ownership. Keeping
        /// it in a static field holds the reference for the process lifetime.
        /// </summary>
        static Mutex app_mutex = new Mutex(true, "{6A1F833E-7860-46F8-8DBD-FD7BBA3F7084}");

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            try
            {
                // The zero timeout makes this a non-blocking test. It returns true when this
                // process owns the mutex, and false when another instance holds it, in which case
                // a message naming the executing assembly is shown and Main returns.
                if (!app_mutex.WaitOne(TimeSpan.Zero, false))
                {
                    string ExeName = Assembly.GetExecutingAssembly().GetName().Name;
                    MessageBox.Show(ExeName + " is already running !", ExeName, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                // The UI culture copies the culture just set, so both follow
                // BLShared.DefaultCulture before any form opens.
                BLShared.CurrentCulture = BLShared.DefaultCulture;
                BLShared.CurrentUICulture = BLShared.CurrentCulture;
                // Runs before anything reads or writes files under
                // BusinessLogic.p_DynamicUpdateFolder, such as the XML settings classes whose
                // default paths are built from it.
                CreateDynamicUpdateFolder();

                // Setup the sogleton logger to log to the necessary objects
                Log Logger = Log.Instance;
                FileLogger Flog = new FileLogger(BusinessLogic.p_LoggerFolder);
                DebugLogger DBLogger = new DebugLogger();
                SplashLogger SplashLogger = new SplashLogger(Resources.GARRALIADynamicUpdate);
                // Observers are registered before the first LogMsg call, so the starting message
                // already reaches all three targets.
                Logger.RegisterObserver(DBLogger);
                Logger.RegisterObserver(Flog);
                Logger.RegisterObserver(SplashLogger);
                Log.Instance.LogMsg("Starting application.", Log.Level.DEBUG);

                // Check for correct license
                Log.Instance.LogMsg("Checking license information.", Log.Level.INFO);
                LicenseLogic license = new LicenseLogic();
                license.CheckForValidLicence(SoftwareCode.DynamicUpdater);
                if (!license.CheckActiveLicence())
                {
                    Log.Instance.LogMsg("No valid software license.", Log.Level.ERR);
                    LicenceForm lform = new LicenceForm();
                    lform.ShowLanguageList = true;
                    DialogResult res = lform.ShowDialog();
                    // Disposed with the message boxes it owns before any exit, so none is finalized later.
                    lform.Dispose();
                    // Cancel exits, Ignore continues at once because the dialog imported a
                    // licence, and any other result repeats the licence check before deciding.
                    if (res == DialogResult.Cancel)
                    {
                        // Kill app
                        if (Application.MessageLoop)
                        {
                            Logger.Terminate();
                            Application.Exit();
                        }
                        else
                        {
                            Logger.Terminate();
                            // Use this since we are a console app.
                            SecurityPermission permission = new SecurityPermission(SecurityPermissionFlag.UnmanagedCode);
                            // Demand throws when unmanaged-code permission is lacking, which lands
                            // in the catch at the end of Main. Otherwise Environment.Exit ends the
                            // process with exit code 1.
                            permission.Demand();
                            Environment.Exit(1);
                        }
                    }
                    else if (res == DialogResult.Ignore)
                    {
                        // Just continue as the license was imported
                    }
                    else
                    {
                        license.CheckForValidLicence(SoftwareCode.DynamicUpdater);
                        if (!license.CheckActiveLicence())
                        {
                            MessageBox.Show("No valid software license active.", "License warning", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            // Kill app
                            if (Application.MessageLoop)
                            {
                                Logger.Terminate();
                                Application.Exit();
                            }
                            else
                            {
                                Logger.Terminate();                                 
                                // Use this since we are a console app.
                                SecurityPermission permission = new SecurityPermission(SecurityPermissionFlag.UnmanagedCode);
                                permission.Demand();
                                Environment.Exit(1);
                            }
                        }
                    }
                }
                // Application.Run blocks until MainForm closes.
                Application.Run(new MainForm(license.p_fullFileName, SoftwareCode.DynamicUpdater, GARRALIA.SharedClasses.Classes.WS_Enums.WSOrbtainTokenAndOrIdType.DynamicUpdate));
            }
            catch (Exception ex)
            {
                // Only the message is shown; the type and stack trace are not reported here.
                MessageBox.Show(ex.Message);
            }          
        }

        /// <summary>
        /// Ensures p_DynamicUpdateFolder exists. When the old folder is present, it replaces the
        /// current one: the current folder is deleted recursively first, because Directory.Move
        /// fails when the destination exists, and then the old folder moves over with its contents.
        /// Otherwise the folder is only created when missing, so existing files are kept.
        /// </summary>
        private static void CreateDynamicUpdateFolder()
        {
            try
            {
                if (Directory.Exists(BusinessLogic.p_OldDynamicUpdateFolder) == true)
                {
                    if (Directory.Exists(BusinessLogic.p_DynamicUpdateFolder) == true)
                    {
                        Directory.Delete(BusinessLogic.p_DynamicUpdateFolder, true);
                    }
                    Directory.Move(BusinessLogic.p_OldDynamicUpdateFolder, BusinessLogic.p_DynamicUpdateFolder);
                }
                else
                {
                    if (Directory.Exists(BusinessLogic.p_DynamicUpdateFolder) == false)
                    {
                        Directory.CreateDirectory(BusinessLogic.p_DynamicUpdateFolder);
                    }
                }
            }
            catch (Exception ex)
            {
                // The error goes back to Main, whose catch shows the message and stops start-up.
                throw ex;
            }
        }
    }
}
