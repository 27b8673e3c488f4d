/*
 * Reads and writes operator records through NHibernate, using sessions opened from the shared host
 * session factory. Each call opens and disposes its own session and transaction. Save first copies
 * the incoming IOperator into this DAL entity type and then persists that copy.
 */
using System;
using System.Collections.Generic;
using TankTest.Common.Interfaces;
using TankTest.Common;

namespace TankTest.DAL.Entities
{
    public class Operator : TankTest.Common.Operator, IOperator
    {
        public static string DataPath;

        public Operator()
        {
        }

        public Operator(IOperator o)
        {
            // At runtime the argument must be a Common.Operator, or this cast throws
            // InvalidCastException.
            Common.Converter.CopyProperties<Common.Operator, Operator>((Common.Operator)o, this);
        }

        /// <summary>
        /// Operators live in the host database (OperatorMap is a host mapping); fileName is not read.
        /// </summary>
        public static System.Collections.Generic.IList<IOperator> GetData(string fileName)
        {
            List<IOperator> operators = new List<IOperator>();
            try
            {
                // The query runs inside a transaction that is never committed. Both the session
                // and the transaction are disposed when these blocks exit.
                using (NHibernate.ISession session = TankTestHostDomain.sessionFactory.OpenSession())
                {
                    using (NHibernate.ITransaction tx = session.BeginTransaction())
                        operators = (List<IOperator>)session.CreateCriteria(typeof(IOperator)).List<IOperator>();
                }
            }
            catch (Exception)
            {
                throw;
            }
            return operators;
        }

        /// <summary>
        /// Save an Operator.
        /// </summary>
        /// <param name="operatorToSave">The Operator to be saved.</param>
        public static void Save(string dbFile, IOperator operatorToSave)
        {
            using (NHibernate.ISession session = TankTestHostDomain.sessionFactory.OpenSession())
            {
                using (NHibernate.ITransaction tx = session.BeginTransaction())
                {
                    // The session saves this new DAL Operator instead of the caller's own object.
                    Operator entity = new Operator(operatorToSave);
                    session.Save(entity);
                    // The insert is stored only when this commit runs. If Save throws first, the
                    // transaction is disposed without ever being committed.
                    tx.Commit(); //commit
                }
            }
        }
    }
}
