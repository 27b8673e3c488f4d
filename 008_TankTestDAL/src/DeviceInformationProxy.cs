/*
 * Reads and saves the single device-information record stored in a data file whose path the caller
 * passes in. Each call builds its own session factory through TankTestDomain.SessionFactory for
 * that file, opens one session and one transaction, and disposes all of them before returning.
 */
using NHibernate;

using TankTest.Common.Interfaces;
using TankTest.Common;

namespace TankTest.DAL
{
    public class DeviceInformationProxy
    {
        static string DataPath;

        public static Common.Interfaces.IDeviceInformation GetData(string dbFile)
        {
            // The query below replaces this object, so the method returns null when the file holds
            // no row, and UniqueResult throws if more than one row exists.
            Common.Interfaces.IDeviceInformation deviceInformation = new Common.DeviceInformation();

            using (ISessionFactory factory = TankTestDomain.SessionFactory(dbFile))
            using (ISession session = factory.OpenSession())
            using (session.BeginTransaction())
            {
                deviceInformation = session.CreateCriteria(typeof(Common.Interfaces.IDeviceInformation))
                                                                        .UniqueResult<Common.Interfaces.IDeviceInformation>();
            }


            return deviceInformation;
        }

        public static void Save(string dbFile, IDeviceInformation deviceInformation)
        {
            using (ISessionFactory factory = TankTestDomain.SessionFactory(dbFile))
            using (ISession session = factory.OpenSession())
            using (ITransaction transaction = session.BeginTransaction())
            {
                // SaveOrUpdate inserts a new object and updates one that is already stored.
                session.SaveOrUpdate(deviceInformation);
                // Commit flushes the SaveOrUpdate to the file; disposing the transaction without
                // it would roll the change back.
                transaction.Commit();
            }
        }
    }
}
