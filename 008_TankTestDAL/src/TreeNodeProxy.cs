/*
 * Reads the tree-node table of a caller-named data file and checks its structure. Each method
 * builds a session factory for that file with TankTestDomain.SessionFactory and disposes it before
 * returning. HasValidTreeNodeStructure runs up to three queries in order, stopping at the first
 * one that finds a problem.
 */
using NHibernate;
using NHibernate.Criterion;
using System;
using System.Collections.Generic;
using System.Linq;
using TankTest.Common;
using TankTest.Common.Interfaces;

namespace TankTest.DAL
{
    public class TreeNodeProxy
    {
        public static string DataPath;
        public static TreeNodeList GetData(string dbFile)
        {
           TreeNodeList treeNodeList = new TreeNodeList();
            try
            {
                using (ISessionFactory factory = TankTestDomain.SessionFactory(dbFile))
                using (ISession session = factory.OpenSession())
                using (session.BeginTransaction())
                { 
                    // Loads every tree-node row as TreeNode and passes the list to the
                    // TreeNodeList in one Set call.
                    treeNodeList.Set(session.CreateCriteria(typeof(Common.Interfaces.ITreeNode))
                                                                 .List<TreeNode>().ToList());
                }
            }
            catch (Exception)
            {
                throw;
            }
                return treeNodeList;
        }

        public static bool HasValidTreeNodeStructure(string dbFile)
        {
           
            // Each flag marks one failing check; the result is true only when all three stay
            // false.
            bool testOrRefNodeFound = false;
            bool testChildMissing = false;
            bool refChildMissing = false;
            try
            {
                using (ISessionFactory factory = TankTestDomain.SessionFactory(dbFile))
                using (ISession session = factory.OpenSession())
                using (session.BeginTransaction())
                {
                    // Set when a matching 'Test' or 'Ref' node exists, and that makes the result
                    // false.
                    testOrRefNodeFound = session.QueryOver<Common.Interfaces.ITreeNode>().Where(n => (n.Key == 5 && n.Name == "Test") || (n.Key == 6 && n.Name == "Ref")).RowCount() > 0;
                    //if the previous query did not find at least one 'Test' or one 'Ref' node, check more structures:
                    if (!testOrRefNodeFound)
                    {
                        Common.TreeNode parentAlias = null;
                        Common.TreeNode childAlias = null;

                        // Selects the ParentId of every node with Key 5.
                        var testDetailsSubquery = QueryOver.Of<Common.TreeNode>(() => childAlias)
                       .Select(x => childAlias.ParentId)
                       .Where(() => childAlias.Key == 5);
                        //find 'Ref' nodes with invalid structure
                        var refDetailSubquery = QueryOver.Of<Common.TreeNode>(() => childAlias).Select(x => childAlias.ParentId).Where(() => childAlias.Key == 6);
                        // Finds nodes with Key 1 whose Id is not the ParentId of any Key 5 node.
                        // The string "parentAlias.Key" names the alias by its variable name, so
                        // renaming parentAlias breaks this restriction.
                        testChildMissing = session.QueryOver<Common.TreeNode>(() => parentAlias).And(Restrictions.Eq("parentAlias.Key", 1)).WithSubquery.WhereProperty(() => parentAlias.Id).NotIn(testDetailsSubquery).List().Count > 0;

                        if (!testChildMissing)
                        {
                            // The same check against Key 6 children; it runs only when every Key 1
                            // node already has a Key 5 child.
                            refChildMissing = session.QueryOver<Common.TreeNode>(() => parentAlias).And(Restrictions.Eq("parentAlias.Key", 1)).WithSubquery.WhereProperty(() => parentAlias.Id).NotIn(refDetailSubquery).List().Count > 0;
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            // Example: a single Key 1 node with Id 10, one Key 5 child and one Key 6 child both
            // with ParentId 10, and no node named "Test" or "Ref" gives true.
            return !(testOrRefNodeFound || testChildMissing || refChildMissing);
        }
    }
}
