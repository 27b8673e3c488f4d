/*
 * Reads and saves the single user-config record in the host database through the shared
 * TankTestHostDomain factory.
 */
using NHibernate;
using TankTest.Common.Interfaces;

namespace TankTest.DAL
{
    public class UserConfigProxy
    {
        public static IUserConfig GetData()
        {
            IUserConfig config = new Common.UserConfig();

            using (ISession session = TankTestHostDomain.sessionFactory.OpenSession())
            using (session.BeginTransaction())
            {
                // This replaces the default object, so the method returns null when no row exists
                // and throws if there are several.
                config = session.CreateCriteria(typeof(Common.Interfaces.IUserConfig))
                                             .UniqueResult<Common.Interfaces.IUserConfig>();
            }

            return config;
        }

        public static void Save(IUserConfig config)
        {
            using (ISession session = TankTestHostDomain.sessionFactory.OpenSession())
            using (ITransaction transaction = session.BeginTransaction())
            {
                session.SaveOrUpdate(config);
                // The save is written only when this commit runs.
                transaction.Commit();
            }
        }   
    }
}
