/*
 * Reads and saves the device-information record of a given database file through
 * DeviceInformationProxy. A failed read gives the caller null, while a failed save passes the
 * exception on.
 */
using System;
using TankTest.Common;
using TankTest.Common.Interfaces;
using System.Data;
using TankTest.DAL;

namespace TankTest.BAL
{
    public class DeviceInformationController
    {
        #region Get

        public static IDeviceInformation GetData(string dbFile)
        {
            // Stays null when the proxy throws, because the empty catch below discards every
            // exception.
            IDeviceInformation deviceInformation = null;

            try
            {
                deviceInformation = DeviceInformationProxy.GetData(dbFile);
            }
            catch
            {
            }

            return deviceInformation;
        }
        #endregion

        #region Save

        public static void Add(string dbFile, IDeviceInformation deviceInformation)
        {
            try
            {
                DeviceInformationProxy.Save(dbFile, deviceInformation);
            }
            catch (Exception exc)
            {
                throw exc;
            }
        }
        #endregion
    }
}
