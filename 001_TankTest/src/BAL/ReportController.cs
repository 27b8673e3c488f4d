using System;
using System.Collections.Generic;
using System.Linq;
using TankTest.Common;
using System.Data;
using TankTest.DAL;
using TankTest.Common.Interfaces;

namespace TankTest.BAL
{
	/// <summary>
	/// m_UserConfig is static, so each constructor call replaces it for all instances and for
	/// GetNextReportNum.
	/// </summary>
	public class ReportController
	{
		private IReport m_Report;
		private static IUserConfig  m_UserConfig;

		#region constructor
		public ReportController(IUserConfig userConfig)
			: this(userConfig, new Report())
		{
		}
		
		public ReportController(IUserConfig userConfig, IReport report)
		{
			m_UserConfig = userConfig;
			m_Report = report;
		}
		#endregion

		#region get

		public static IList<IReport> GetData()
		{
			IList<IReport> result = new List<IReport>();

			IEnumerable<IReport> reports = ReportProxy.GetData();

			foreach (IReport r in reports)
			{
				result.Add(r);
			}

			return result;
		}

		public static IList<IMeasurementBase> GetMeasurementDetails(string dbFile, IMeasurementBase summaryRecord)
		{
			return MeasurementProxy.GetDetails(dbFile, summaryRecord);
		}

		/// <summary>
		/// Returns the first detail for the node, or null when none matches.
		/// </summary>
		public static ITankTestDetail GetTankTestDetail(IList<ITankTestDetail> tankTestDetails, int treeNodeId)
		{
			int detailCount = tankTestDetails.Count;

			for (int i = 0; i < detailCount; i++)
			{
				if (tankTestDetails[i].TankNodeId == treeNodeId)
				{
					return tankTestDetails[i];
				}
			}

			return null;
		}

        public static IList<IMeasurementBase> GetGARRALIA340MeasurementDetails(IMeasurementBase summaryRecord)
        {
            // The measurement summary record for GARRALIA 340 measurements contains all measurement values i.e. RMS. Create the individual records and return them.
            // This behavior is required for the measurement details report
            List<string> rms = summaryRecord.RMSValues.Split(';').ToList<string>();
            int rmsCount = rms.Count;

            List<MeasurementBase> measurements = new List<MeasurementBase>();

            for (int idx = 0; idx < rmsCount; idx++)
            {
                MeasurementBase measurement = new MeasurementBase();
                measurement.Rms = float.Parse(rms[idx]);
                measurements.Add(measurement);
            }

            return measurements.Select(x => (IMeasurementBase)x).ToList();
        }

		public static int GetLastReportNumIncrement()
		{
			return ReportProxy.GetLastReportNumIncrement();
		}

		#endregion

		#region Other

		/// <summary>
		/// Replaces the report given to the constructor.
		/// </summary>
		public void InitReport(IReport report, string licenseSerialNum)
		{
			m_Report = report;
			m_Report.DocumentNumBase = GetNextReportNum(true, licenseSerialNum, true);
		}

		/// <summary>
		/// Requires a ReportController to have been constructed first; otherwise m_UserConfig is
		/// null. When userConfigCanOverride is set, a NextReportNum of 0 or more overrides the stored
		/// count. For example, with a pad length of 5 and a last increment of 41, the result is
		/// serial + separator + "00042".
		/// </summary>
		public static string GetNextReportNum(bool includePrefix, string licenseSerialNum, bool userConfigCanOverride)
		{
			string reportNum = "";
			int reportNumIncrement = -1;

			bool useLicensePrefix = true;

			if (userConfigCanOverride && m_UserConfig.NextReportNum > -1)
			{
				reportNumIncrement = m_UserConfig.NextReportNum;
			}
			else
			{
				reportNumIncrement = ReportProxy.GetLastReportNumIncrement() + 1;
			}

			// useLicensePrefix is always true, so only includePrefix decides.
			if ((includePrefix) && (useLicensePrefix))
			{
				reportNum = reportNum + licenseSerialNum + Common.Settings.ReportNumLicenseSeparator;
			}

			reportNum = reportNum + reportNumIncrement.ToString().PadLeft(Common.Settings.ReportNumPadLength, '0');

			return reportNum;
		}
		
		public void Save()
		{
			ReportProxy.Save(m_Report);
		}
		#endregion
	}
}
