using NHibernate;

using TankTest.Common.Interfaces;
using TankTest.Common;

namespace TankTest.DAL
{
    public class PCInformationProxy
    {
        static string DataPath;

        /// <summary>
        /// Reads the single PC information row from the device file; returns null when there is
        /// none, and UniqueResult throws if there are several.
        /// </summary>
        public static Common.Interfaces.IPCInformation GetData(string dbFile)
        {
            Common.Interfaces.IPCInformation PCInformation = new Common.PCInformation();

            using (ISession session = TankTestDomain.sessionFactory(dbFile).OpenSession())
            using (session.BeginTransaction())
            {
                PCInformation = session.CreateCriteria(typeof(Common.Interfaces.IPCInformation))
                                                                        .UniqueResult<Common.Interfaces.IPCInformation>();
            }


            return PCInformation;
        }

        public static void Save(string dbFile, IPCInformation PCInformation)
        {
            using (ISession session = TankTestDomain.sessionFactory(dbFile).OpenSession())
            using (ITransaction transaction = session.BeginTransaction())
            {
                // Save always inserts, so saving an object that is already stored adds a second
                // row, and later reads through UniqueResult then throw.
                session.Save(PCInformation);
                transaction.Commit();
            }
        }
    }
}
