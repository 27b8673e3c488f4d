/*
 * Thin pass-through to DownloadProxy: GetData copies the proxy's enumerable into a new List, so
 * callers get an indexable list of their own, and Save forwards one download unchanged.
 */
using System.Collections.Generic;
using TankTest.Common;
using TankTest.DAL;
using System.Data;
using TankTest.Common.Interfaces;


namespace TankTest.BAL
{
	public class DownloadController
	{
		#region Get

		public static IList<IDownload> GetData()
		{
			IList<IDownload> dl = new List<IDownload>();

			IEnumerable<IDownload> downloads = DownloadProxy.GetData();

			foreach (IDownload d in downloads)
			{
				dl.Add(d);
			}

			return dl;
		}
		#endregion

		#region Save
		
		public static void Save(IDownload download)
		{
			DownloadProxy.Save(download);
		}
		#endregion
	}
}
