/*
 * Reads and writes measurement records in a database file chosen on each call. Every method builds
 * a session factory from the file path through TankTestDomain, opens one session and transaction,
 * runs its queries, and disposes all three before returning, so nothing is cached between calls.
 * Several readers compare only the file name with Settings.GARRALIA340DeviceDatabaseName to decide
 * which queries run. Only Save commits; the read methods leave their transaction uncommitted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using NHibernate;
using NHibernate.Criterion;
using NHibernate.Linq;
using TankTest.Common;
using TankTest.Common.Enums;
using TankTest.Common.Helpers;
using TankTest.Common.Interfaces;
using TreeNode = TankTest.Common.TreeNode;

namespace TankTest.DAL
{
    public class MeasurementProxy
    {
        public static string DataPath;

        /// <summary>
        /// Queries the interface type, so NHibernate returns rows of every mapped class that
        /// implements IMeasurementBase, whatever its table.
        /// </summary>
        public static IList<MeasurementBase> GetData(string dbFile)
        {
            var result = new List<MeasurementBase>();
            try
            {
                using (var factory = TankTestDomain.SessionFactory(dbFile))
                using (var session = factory.OpenSession())
                using (session.BeginTransaction())
                {
                    result = session.CreateCriteria(typeof(IMeasurementBase))
                        .List<MeasurementBase>() as List<MeasurementBase>;
                }
            }
            catch (Exception)
            {
                // A bare throw rethrows the exception unchanged, so the caller keeps the original
                // stack trace.
                throw;
            }
            return result;
        }

        /// <summary>
        /// Returns the records shown as summaries: reference records, test summaries, and dynamic
        /// records whose SensorSoftId is a key of SensorChannelMapper.All. For the GARRALIA340
        /// file, test summaries are left out and the reference and dynamic records are narrowed by
        /// category.
        /// </summary>
        public static IList<MeasurementBase> GetSummaries(string dbFile)
        {
            var result = new List<MeasurementBase>();
            try
            {


                using (var factory = TankTestDomain.SessionFactory(dbFile))
                using (var session = factory.OpenSession())
                using (session.BeginTransaction())
                {

                    // Check which device is connected (46 oder 340) and check file name:
                    // if File name for ST340 is found, then read reduced dataset, else getting all records from db-file
                    string filename = Path.GetFileName(dbFile);
                    // Only the file name is compared, so a file with the GARRALIA340 name in any folder
                    // takes the reduced branch.
                    if (filename == Settings.GARRALIA340DeviceDatabaseName)
                    {
                        // On the reduced branch only the Reference category is read from reference
                        // records and only DynamicPressure from dynamic records; the 340 mappings
                        // hold no summaries.
                        result = session.QueryOver<ReferenceMeasurement>()
                             .Where(r => r.MeasurementCategory == MeasurementCategory.Reference)
                             .List<MeasurementBase>() as List<MeasurementBase>;

                        // On both branches, dynamic records whose SensorSoftId is not a key of
                        // SensorChannelMapper.All are skipped, so a channel missing from that
                        // mapper never reaches the result.
                        result.AddRange(session.QueryOver<DynamicMeasurement>()
                                .Where(r => r.MeasurementCategory == MeasurementCategory.DynamicPressure)
                                   .WhereRestrictionOn(x => x.SensorSoftId).IsIn(SensorChannelMapper.All.Keys)
                                       .List<MeasurementBase>() as List<MeasurementBase>);
                    }
                    else
                    {
                        // The reference query replaces the empty list created above, and the later
                        // queries append to it, so references come first, then summaries, then
                        // dynamic records.
                        result = session.QueryOver<ReferenceMeasurement>()
                        .List<MeasurementBase>() as List<MeasurementBase>;

                        result.AddRange(session.QueryOver<TestMeasurementSummary>()
                            .List<MeasurementBase>() as List<MeasurementBase>);

                        result.AddRange(session.QueryOver<DynamicMeasurement>()
                            .WhereRestrictionOn(x => x.SensorSoftId).IsIn(SensorChannelMapper.All.Keys)
                            .List<MeasurementBase>() as List<MeasurementBase>);

                    }





                }
            }
            catch (Exception)
            {
                throw;
            }
            return result;
        }

        /// <summary>
        /// Returns an empty list for any file whose name is not the GARRALIA340 database name; no query
        /// runs then.
        /// </summary>
        public static IList<TankTestDetail> GetTankTestDetails(string dbFile)
        {
            // The result stays empty, not null, when the file is not the GARRALIA340 database.
            var result = new List<TankTestDetail>();
            try
            {
                using (var factory = TankTestDomain.SessionFactory(dbFile))
                using (var session = factory.OpenSession())
                using (session.BeginTransaction())
                {
                    string filename = Path.GetFileName(dbFile);
                    if (filename == Settings.GARRALIA340DeviceDatabaseName)
                    {
                        result = session.QueryOver<TankTestDetail>()
                            .List<TankTestDetail>() as List<TankTestDetail>;
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            return result;
        }

        /// <summary>
        /// Returns the tank test details that share the summary record's TankNodeId; as in the
        /// overload above, any other file name yields an empty list without running a query.
        /// </summary>
        public static IList<ITankTestDetail> GetTankTestDetails(string dbFile, ITankTestDetail summaryRecord)
        {
            IList<ITankTestDetail> result = new List<ITankTestDetail>();
            try
            {
                using (var factory = TankTestDomain.SessionFactory(dbFile))
                using (var session = factory.OpenSession())
                using (session.BeginTransaction())
                {

                    string filename = Path.GetFileName(dbFile);
                    if (filename == Settings.GARRALIA340DeviceDatabaseName)
                    {
                        // Querying the interface covers every mapped class that implements
                        // ITankTestDetail.
                        result = session.QueryOver<ITankTestDetail>()
                                .Where(m => m.TankNodeId == summaryRecord.TankNodeId)
                                .List<ITankTestDetail>() as List<ITankTestDetail>;

                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
            return result;
        }

        /// <summary>
        /// Returns every measurement of the summary's tree node recorded from the summary's start
        /// up to that start plus its duration, with both bounds included. For example, RecordedOn
        /// 10:00:00 with DurationInSeconds 90 selects records from 10:00:00 to 10:01:30. The
        /// summary itself matches too when it is stored in this file, since its own time is the
        /// lower bound. Unlike the other readers, this runs on any file name.
        /// </summary>
        public static IList<IMeasurementBase> GetDetails(string dbFile, IMeasurementBase summaryRecord)
        {
            IList<IMeasurementBase> result = new List<IMeasurementBase>();
            try
            {
                using (var factory = TankTestDomain.SessionFactory(dbFile))
                using (var session = factory.OpenSession())
                using (session.BeginTransaction())
                {
                    result = session.QueryOver<IMeasurementBase>()
                            .Where(m => m.TreeNodeId == summaryRecord.TreeNodeId)
                            .WhereRestrictionOn(m => m.RecordedOn).IsBetween(summaryRecord.RecordedOn)
                                .And(summaryRecord.RecordedOn.AddSeconds(summaryRecord.DurationInSeconds))
                            .List<IMeasurementBase>() as List<IMeasurementBase>;
                }
            }
            catch (Exception)
            {
                throw;
            }
            return result;
        }

        /// <summary>
        /// Takes the newest record of each of the three measurement tables (a GARRALIA340 file has
        /// no summary table), then the newest of those. Several rows sharing a table's maximum
        /// time are all loaded before MaxBy picks one.
        /// </summary>
        public static IMeasurementBase GetLastMeasurement(string dbFile)
        {
            IMeasurementBase result = null;
            using (var factory = TankTestDomain.SessionFactory(dbFile))
            using (var session = factory.OpenSession())
            using (session.BeginTransaction())
            {
                // Each subquery yields the greatest RecordedOn of one table and runs inside its
                // outer query, so each table costs one round trip.
                QueryOver<ReferenceMeasurement> referenceMaxSubquery = QueryOver.Of<ReferenceMeasurement>()
                   .SelectList(p => p.SelectMax(m => m.RecordedOn));

                QueryOver<TestMeasurementSummary> summaryMaxSubquery = QueryOver.Of<TestMeasurementSummary>()
                    .SelectList(p => p.SelectMax(m => m.RecordedOn));

                QueryOver<DynamicMeasurement> dynamicMaxSubquery = QueryOver.Of<DynamicMeasurement>()
                    .SelectList(p => p.SelectMax(m => m.RecordedOn));



                var maxList = new List<IMeasurementBase>();
                maxList.AddRange(session.QueryOver<ReferenceMeasurement>()
                    .WithSubquery.WhereProperty(m => m.RecordedOn).Eq(referenceMaxSubquery)
                        .List<IMeasurementBase>() as List<IMeasurementBase>);

                // The GARRALIA340 mappings hold no summaries (see GetSummaries).
                if (Path.GetFileName(dbFile) != Settings.GARRALIA340DeviceDatabaseName)
                    maxList.AddRange(session.QueryOver<TestMeasurementSummary>()
                        .WithSubquery.WhereProperty(m => m.RecordedOn).Eq(summaryMaxSubquery)
                            .List<IMeasurementBase>() as List<IMeasurementBase>);

                maxList.AddRange(session.QueryOver<DynamicMeasurement>()
                    .WithSubquery.WhereProperty(m => m.RecordedOn).Eq(dynamicMaxSubquery)
                        .List<IMeasurementBase>() as List<IMeasurementBase>);

                // Picks the newest across tables; for example, a reference maximum of 09:00 and a
                // dynamic maximum of 09:30 returns the dynamic record.
                result = maxList.MaxBy(m => m.RecordedOn);
            }
            return result;
        }





        /// <summary>
        /// SaveOrUpdate inserts the measurement or updates its row in the given file, as NHibernate
        /// judges from its id.
        /// </summary>
        public static void Save(string dbFile, IMeasurementBase measurement)
        {
            using (var factory = TankTestDomain.SessionFactory(dbFile))
            using (var session = factory.OpenSession())
            using (var tran = session.BeginTransaction())
            {
                session.SaveOrUpdate(measurement);

                // Without this commit, disposing the transaction would roll the change back.
                tran.Commit();
            }
        }
    }
}
