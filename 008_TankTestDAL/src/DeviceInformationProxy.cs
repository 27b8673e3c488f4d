using NHibernate;

using TankTest.Common.Interfaces;
using TankTest.Common;

namespace TankTest.DAL
{
    public class DeviceInformationProxy
    {
        static string DataPath;

        /// <summary>
        /// Reads the single device information row from the given file; returns null when there is
        /// none, and UniqueResult throws if there are several.
        /// </summary>
        public static Common.Interfaces.IDeviceInformation GetData(string dbFile)
        {
            Common.Interfaces.IDeviceInformation DeviceInformation = new Common.DeviceInformation();

            using (ISession session = TankTestDomain.sessionFactory(dbFile).OpenSession())
            using (session.BeginTransaction())
            {
                DeviceInformation = session.CreateCriteria(typeof(Common.Interfaces.IDeviceInformation))
                                                                        .UniqueResult<Common.Interfaces.IDeviceInformation>();
            }


            return DeviceInformation;
        }

        public static void Save(string dbFile, IDeviceInformation DeviceInformation)
        {
            using (ISession session = TankTestDomain.sessionFactory(dbFile).OpenSession())
            using (ITransaction transaction = session.BeginTransaction())
            {
                // Save always inserts, so calling it twice for one device file leaves two rows,
                // which makes GetData throw.
                session.Save(DeviceInformation);
                transaction.Commit();
            }
        }
    }
}
