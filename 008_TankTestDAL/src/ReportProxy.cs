/*
 * Reads, saves and numbers reports kept in the host database through the shared host session
 * factory. GetLastReportNumIncrement derives the numeric part of the newest report's document
 * number, so the caller can work out the next number.
 */
using NHibernate;
using System;
using System.Collections.Generic;
using System.Linq;
using TankTest.Common;
using TankTest.Common.Interfaces;

namespace TankTest.DAL
{
    public class ReportProxy
    {
        public static IList<Report> GetData()
        {
            IList<Report> reports = new List<Report>();

            try
            {
                using (ISession session = TankTestHostDomain.sessionFactory.OpenSession())
                using (session.BeginTransaction())
                {
                    // Selects every row mapped for IReport and types the results as the Report
                    // class.
                    reports = session.CreateCriteria(typeof(Common.Interfaces.IReport))
                                                                 .List<Report>();
                }
            }
            catch (Exception)
            {
                throw;
            }
                return reports;
        }

        public static int GetLastReportNumIncrement()
        {
            // Stays 0 when there are no reports or the number part does not parse.
            int reportNumIncrement = 0;
            try
            { 
                using (ISession session = TankTestHostDomain.sessionFactory.OpenSession())
                using (session.BeginTransaction())
                { 
                    Common.Interfaces.IReport reportAlias = null;

                    // Orders all reports by GeneratedOn, newest first, loads them and keeps only
                    // the first.
                    Common.Interfaces.IReport lastReport = session.QueryOver(() => reportAlias).OrderBy(() => reportAlias.GeneratedOn).Desc.List().FirstOrDefault();
                    if (lastReport != null)
                    {
                        string documentNumBase = lastReport.DocumentNumBase;
                        if (documentNumBase.Contains(Settings.ReportNumLicenseSeparator))
                        {
                            // Removes everything up to and including the first character of the
                            // separator; with a separator of "-", "AB-0042" becomes "0042".
                            documentNumBase = documentNumBase.Remove(0, documentNumBase.IndexOf(Settings.ReportNumLicenseSeparator) + 1);
                        }
                        // TryParse sets the value to 0 on failure, so "0042" gives 42 while a
                        // non-numeric remainder gives 0.
                        _ = int.TryParse(documentNumBase, out reportNumIncrement);
                    }

                }
            }
            catch (Exception)
            {
                throw;
            }

            return reportNumIncrement;
        }

        public static void Save(IReport report)
        {
            using (ISession session = TankTestHostDomain.sessionFactory.OpenSession())
            using (ITransaction transaction = session.BeginTransaction())
            {
                session.SaveOrUpdate(report);
                transaction.Commit();
            }
        }
    }
}
