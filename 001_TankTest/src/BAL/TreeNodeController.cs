/*
 * Exposes one check, forwarded to TreeNodeProxy, of whether a database file has a valid tree node
 * structure.
 */
using TankTest.Common;
using TankTest.DAL;
using System.Windows.Forms;

namespace TankTest.BAL
{
    public class TreeNodeController
    {
        public static bool HasValidTreeNodeStructure(string dbFile)
        {
            return TreeNodeProxy.HasValidTreeNodeStructure(dbFile);
        }
    }
}
