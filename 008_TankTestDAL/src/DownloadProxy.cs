/*
 * Lists and saves download records in the host database. Both methods use the one shared
 * TankTestHostDomain.sessionFactory, so no data-file path is needed, and each call opens and
 * disposes its own session.
 */
using NHibernate;
using System.Collections.Generic;
using TankTest.Common.Interfaces;

namespace TankTest.DAL
{
    public class DownloadProxy
    {
        public static IList<Common.Interfaces.IDownload> GetData()
        {
            List<Common.Interfaces.IDownload> logs = new List<Common.Interfaces.IDownload>();

            using (ISession session = TankTestHostDomain.sessionFactory.OpenSession())
            using (session.BeginTransaction())
            {
                // The criteria select every row mapped for IDownload, with no filter or ordering
                // applied.
                logs = session.CreateCriteria(typeof(Common.Interfaces.IDownload))
                                                             .List<Common.Interfaces.IDownload>() as List<Common.Interfaces.IDownload>;
            }

            return logs;
        }

        public  static void Save(Common.Interfaces.IDownload log)
        {
            using (ISession session = TankTestHostDomain.sessionFactory.OpenSession())
            using (ITransaction transaction = session.BeginTransaction())
            {
                session.SaveOrUpdate(log);
                // Without this commit the pending insert or update is discarded when the
                // transaction is disposed.
                transaction.Commit();
            }
        }
    }


}
