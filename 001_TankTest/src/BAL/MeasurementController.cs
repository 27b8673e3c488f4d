/*
 * Builds the measurement tree for a database file. Flat tree nodes are loaded and can be given
 * their measurement summaries; tank test details are then attached, and the nodes are rebuilt into
 * a parent/child hierarchy with depths. The other members pass the last-measurement lookup and
 * saves straight to MeasurementProxy.
 */
using System.Collections.Generic;
using System.Linq;
using TankTest.Common;
using System.Data;
using TankTest.DAL;
using TankTest.Common.Helpers;
using TankTest.Common.Interfaces;

namespace TankTest.BAL
{
    public class MeasurementController
    {
        #region Get

        public static TreeNodeList GetData(string dbFile, bool inclMeasurements)
        {
            TreeNodeList data = TreeNodeProxy.GetData(dbFile);

            if (inclMeasurements)
            {
                IList<MeasurementBase> measurements = MeasurementProxy.GetSummaries(dbFile);

                foreach (MeasurementBase measurement in measurements)
                {
                    // Linear scan per summary, so the cost grows with nodes times summaries; a
                    // summary whose TreeNodeId matches no node is dropped silently.
                    TreeNode tn = data.Items.Where(t => t.Id == measurement.TreeNodeId).FirstOrDefault();

                    if (tn != null)
                    {
                        // add measurement to treenode
                        tn.Measurements.Add(measurement);
                    }
                }
            }

            // Unlike summaries, details are loaded even when inclMeasurements is false; details
            // whose TankNodeId matches no node are dropped.
            IList<TankTestDetail> details = MeasurementProxy.GetTankTestDetails(dbFile);

            foreach (TankTestDetail single in details)
            {
                TreeNode tn = data.Items.Where(t => t.Id == single.TankNodeId).FirstOrDefault();

                if (tn != null)
                {
                    // add tank test detail to treenode
                    tn.TankTestDetails.Add(single);
                }
            }

            // Build the hierachy
            data = new TreeNodeList(data.Items.RecursiveJoin<TreeNode, int, TreeNode>(
            element => element.Id,
            element => element.ParentId,
            (element, index, depth, children) => new TreeNode
            {
                Id = element.Id,
                Name = element.Name,
                ParentId = element.ParentId,
                Key = element.Key,
                Order = element.Order,
                Children = new TreeNodeList(children.ToList()),
                Measurements = new List<IMeasurementBase>(element.Measurements),
                TankTestDetails = new List<ITankTestDetail>(element.TankTestDetails),
                Depth = depth
            }).ToList());

            // The returned list holds the TreeNode objects made by the join's selector rather than
            // the ones loaded first, and their measurement and detail lists are new copies.
            return data;
        }

        public static IMeasurementBase GetLastMeasurement(string dbFile)
        {
            return MeasurementProxy.GetLastMeasurement(dbFile);
        }
        #endregion

        #region Save
        public static void Save(string dbFile, IMeasurementBase measurement)
        {
            MeasurementProxy.Save(dbFile, measurement);
        }
        #endregion
    }
}
