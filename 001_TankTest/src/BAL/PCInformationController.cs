/*
 * Reads and saves the PC-information record of a database file through PCInformationProxy. Read
 * errors are swallowed and give null, while save errors reach the caller.
 */
using System;
using TankTest.Common;
using TankTest.Common.Interfaces;
using System.Data;
using TankTest.DAL;

namespace TankTest.BAL
{
    public class PCInformationController
    {
        #region Get
        public static IPCInformation GetData(string dbFile)
        {
            // Returned unchanged if the proxy throws, because the catch below ignores the
            // exception.
            IPCInformation pcInformation = null;

            try
            {
                pcInformation = PCInformationProxy.GetData(dbFile);
            }
            catch
            {
            }

            return pcInformation;
        }
        #endregion

        #region Save

        public static void Add(string dbFile, IPCInformation pcInformation)
        {
            try
            {
                PCInformationProxy.Save(dbFile, pcInformation);
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }
        #endregion
    }
}
