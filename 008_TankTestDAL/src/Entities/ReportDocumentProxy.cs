/*
 * Loads and saves report documents through NHibernate, using sessions opened from the shared host
 * session factory. Each method opens and disposes its own session and transaction. Unlike
 * Operator.Save, this Save hands the caller's object to the session as it is, without copying it.
 */
using System;
using System.Collections.Generic;
using TankTest.Common;

namespace TankTest.DAL.Entities
{
    public class ReportDocumentProxy
    {
        private static string DataPath;

        public static IList<ReportDocument> GetData()
        {
            IList<ReportDocument> doc = new List<ReportDocument>();
            try
            {
                using (NHibernate.ISession session = TankTestHostDomain.sessionFactory.OpenSession())
                {
                    // The criteria target the IReportDocument interface, but the rows are read as
                    // ReportDocument. The read transaction is disposed without a commit.
                    using (NHibernate.ITransaction tx = session.BeginTransaction())
                        doc = (List<ReportDocument>)session.CreateCriteria(typeof(TankTest.Common.Interfaces.IReportDocument)).List<ReportDocument>();
                }
            }
            catch (Exception)
            {
                throw;
            }
            return doc;
        }

        public static void Save(TankTest.Common.Interfaces.IReportDocument reportDocument)
        {
            using (NHibernate.ISession session = TankTestHostDomain.sessionFactory.OpenSession())
            {
                using (NHibernate.ITransaction tx = session.BeginTransaction())
                {
                    // The caller's instance itself is given to the session.
                    session.Save(reportDocument);
                    tx.Commit(); //commit
                }
            }
        }
    }
}
