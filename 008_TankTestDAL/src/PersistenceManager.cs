/*
 * Gives generic load, save and delete operations over one NHibernate session factory. The factory
 * is built when the manager is created, from the default NHibernate configuration plus the mapping
 * resources of the executing assembly. Most operations open a short session for the call and close
 * it at once. GetAll can instead keep a session in a field across calls, steered by its
 * SessionAction argument.
 */
using System;
using System.Collections.Generic;
using NHibernate;
using NHibernate.Cfg;
using NHibernate.Criterion;
using TankTest.Common;
using System.Reflection;
using TankTest.Common.Interfaces;

namespace TankTest.DAL
{
    public class PersistenceManager : IDisposable
    {
        /// <summary>
        /// Built once in the constructor and shared by every method.
        /// </summary>
        private ISessionFactory m_SessionFactory;
        /// <summary>
        /// Used only by GetAll, so the other methods never see the objects it has loaded.
        /// </summary>
        private ISession m_Session;

        public PersistenceManager()
        {
            ConfigureNHibernate();
        }

        public void Dispose()
        {
            m_SessionFactory.Dispose();
        }

        public void Close()
        {
            m_SessionFactory.Close();
        }

        public void Delete<T>(T item)
        {
            using (var session = m_SessionFactory.OpenSession())
            using (session.BeginTransaction())
            {
                session.Delete(item);
                session.Transaction.Commit();
            }
        }

        /// <summary>
        /// Each item is deleted and committed in its own transaction within one session, so if a
        /// later delete fails, the earlier ones stay committed.
        /// </summary>
        public void Delete<T>(IList<T> itemsToDelete)
        {
            using (var session = m_SessionFactory.OpenSession())
            {
                foreach (T item in itemsToDelete)
                {
                    using (session.BeginTransaction())
                    {
                        session.Delete(item);
                        session.Transaction.Commit();
                    }
                }
            }
        }

        /// <summary>
        /// Begin opens a session that stays in the field for later calls; End closes it. Continue
        /// opens one only when none is open, a call with End only needs an earlier Begin, and a
        /// second Begin closes the stored session before it opens a new one.
        /// </summary>
        public IList<T> GetAll<T>(SessionAction sessionAction)
        {
            if (sessionAction == SessionAction.Begin || sessionAction == SessionAction.BeginAndEnd
                || (sessionAction == SessionAction.Continue && (m_Session == null || !m_Session.IsOpen)))
            {
                if (m_Session != null && m_Session.IsOpen)
                {
                    m_Session.Dispose();
                }
                m_Session = m_SessionFactory.OpenSession();
            }

            // Loads every row of T's mapping with no filter; for example, Begin, Continue and End
            // over three calls share one session and its loaded objects.
            IList<T> items = m_Session
                .CreateCriteria(typeof(T))
                .List<T>();

            if (sessionAction == SessionAction.End || sessionAction == SessionAction.BeginAndEnd)
            {
                m_Session.Close();
                m_Session.Dispose();
            }

            return items;
        }

        /// <summary>
        ///  Gets all objects having the property name with a certain value.
        /// </summary>
        public IList<T> GetEquals<T>(string propertyName, object propertyValue)
        {
            using (var session = m_SessionFactory.OpenSession())
            {
                ICriteria criteria = session.CreateCriteria(typeof(T));

                // propertyName names a mapped property of T, not a column; this read opens no
                // transaction.
                criteria.Add(Restrictions.Eq(propertyName, propertyValue));

                return criteria.List<T>();
            }
        }

        public object GetById<T>(int id)
        {
            object result;

            try
            {
                using (ISession session = m_SessionFactory.OpenSession())
                using (session.BeginTransaction())
                {
                    // Get returns null when no row has this id, and the result is typed object, so
                    // callers must cast it.
                    result = session.Get<T>(id);
                }
            }
            catch (Exception)
            {
                throw;
            }
            return result;
        }

        public void Save<T>(T item)
        {
            using (var session = m_SessionFactory.OpenSession())
            using (session.BeginTransaction())
            {
                // SaveOrUpdate inserts or updates, depending on whether NHibernate treats the
                // item's id as unsaved.
                session.SaveOrUpdate(item);

                session.Transaction.Commit();
            }
        }

        private void ConfigureNHibernate()
        {
            var configuration = new Configuration();
            // Configure reads NHibernate's default configuration source, so connection settings
            // come from there rather than from code.
            configuration.Configure();

            var assembly = Assembly.GetExecutingAssembly();
            configuration.AddAssembly(assembly);

            m_SessionFactory = configuration.BuildSessionFactory();
        }
    }
}
