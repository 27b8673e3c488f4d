using System;
using System.Data.Common;
using System.IO;
using System.Reflection;

namespace GARRALIA2xxDAL
{
    /// <summary>
    /// Reads a GARRALIA2xx/340 device database (static.db) copied to this PC, over SQLite through
    /// Mono's own Mono.Data.Sqlite (loaded by name, as TankTest.DAL.MonoSqliteDriver does).
    /// </summary>
    public class GARRALIA2xxDAL : IDisposable
    {
        private readonly DbConnection m_Connection;

        public GARRALIA2xxDAL(string localDbFile)
        {
            Type connectionType = Assembly.Load("Mono.Data.Sqlite, Version=4.0.0.0, Culture=neutral, PublicKeyToken=0738eb9f132ed756").GetType("Mono.Data.Sqlite.SqliteConnection", true);
            // The native library gets the path as it is, so Windows separators are turned into this
            // system's.
            m_Connection = (DbConnection)Activator.CreateInstance(connectionType,
                "Data Source=" + localDbFile.Replace('\\', Path.DirectorySeparatorChar));
            m_Connection.Open();
        }

        public int GetGarraliaDatabaseVersion()
        {
            return Convert.ToInt32(ExecuteScalar("SELECT Version FROM DatabaseVersion"));
        }

        public bool ContainsMeasurements()
        {
            return Convert.ToInt64(ExecuteScalar("SELECT COUNT(*) FROM Measurements")) > 0;
        }

        private object ExecuteScalar(string sql)
        {
            using (DbCommand command = m_Connection.CreateCommand())
            {
                command.CommandText = sql;
                return command.ExecuteScalar();
            }
        }

        public void Dispose()
        {
            m_Connection.Dispose();
        }
    }
}
