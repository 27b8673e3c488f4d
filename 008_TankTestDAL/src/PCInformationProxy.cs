/*
 * Reads and saves the single PC-information record stored in a caller-named data file. Like the
 * device-information proxy, each call builds a session factory for that path with
 * TankTestDomain.SessionFactory, so the file's name decides which mapping set applies.
 */
using NHibernate;

using TankTest.Common.Interfaces;
using TankTest.Common;

namespace TankTest.DAL
{
    public class PCInformationProxy
    {
        static string DataPath;

        public static Common.Interfaces.IPCInformation GetData(string dbFile)
        {
            // Overwritten by the query result: null when no row exists, and UniqueResult throws on
            // more than one row.
            Common.Interfaces.IPCInformation pcInformation = new Common.PCInformation();

            using (ISessionFactory factory = TankTestDomain.SessionFactory(dbFile))
            using (ISession session = factory.OpenSession())
            using (session.BeginTransaction())
            {
                pcInformation = session.CreateCriteria(typeof(Common.Interfaces.IPCInformation))
                                                                        .UniqueResult<Common.Interfaces.IPCInformation>();
            }


            return pcInformation;
        }

        public static void Save(string dbFile, IPCInformation pcInformation)
        {
            using (ISessionFactory factory = TankTestDomain.SessionFactory(dbFile))
            using (ISession session = factory.OpenSession())
            using (ITransaction transaction = session.BeginTransaction())
            {
                // SaveOrUpdate inserts a new object and updates one that is already stored.
                session.SaveOrUpdate(pcInformation);
                // Commit writes the change; without it the transaction rolls back on dispose.
                transaction.Commit();
            }
        }
    }
}
