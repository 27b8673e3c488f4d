/*
 * Models a tree of nodes, each holding its own measurements, and manages which measurements are
 * selected. TreeNode gathers the measurements of the nodes reached through Children and rebuilds
 * that list on every AllMeasurements read. It offers queries, selection of the latest measurement,
 * and a check that at most one black and one red test and reference are selected. TreeNodeList
 * wraps the root nodes in a BindingList and flattens the whole tree once into a cached AllItems.
 * It runs selection and validation over nodes at depth 1 or marked Selected, and moves
 * measurements between nodes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using TankTest.Common.Enums;
using TankTest.Common.Helpers;
using TankTest.Common.Interfaces;

namespace TankTest.Common
{
    [System.Xml.Serialization.XmlType(Namespace = "http://www.garralia.example/common/schemas/tallalin/TankTest/TreeNode")]
    public class TreeNode : ITreeNode
    {

        /// <summary>
        /// Holds the last list built by AllMeasurements. It is overwritten on every read and never
        /// reused as a cache.
        /// </summary>
        private IList<IMeasurementBase> _allMeasurements;

        public virtual int Id { get; set; }
        public virtual string Name { get; set; }
        public virtual int ParentId { get; set; }
        public virtual int Key { get; set; }
        public virtual int Order { get; set; }
        public virtual IList<IMeasurementBase> Measurements { get; set; }
        public virtual IList<ITankTestDetail> TankTestDetails { get; set; }
        /// <summary>
        /// Rebuilt from the subtree on every read, so callers that read it several times, such as
        /// VerifySelection and LastEntry, walk the tree each time. The returned list is new, so
        /// adding to or removing from it changes no node.
        /// </summary>
        public virtual IList<IMeasurementBase> AllMeasurements { get { _allMeasurements = GetAllMeasurements(); return _allMeasurements; } }
        public virtual bool Selected { get; set; }
        public virtual TreeNodeList Children { get; set; }
        /// <summary>
        /// Depth is only stored here. TreeNodeList uses depth 1 to pick the nodes whose selection
        /// it manages.
        /// </summary>
        public virtual int Depth { get; set; }

        public TreeNode()
        {
            Measurements = new List<IMeasurementBase>();
            TankTestDetails = new List<ITankTestDetail>();
            Children = new TreeNodeList();
        }

        /// <summary>
        /// Backed by the integer Key, so setting Key and setting TreeNodeType change the same
        /// value.
        /// </summary>
        public virtual TreeNodeType TreeNodeType
        {
            get { return (TreeNodeType)Key; }
            set { Key = (int)value; }
        }

        public virtual DateTime? LastEntry
        {
            get
            {
                // Null when the subtree has no measurements, otherwise the latest RecordedOn among
                // them.
                if (AllMeasurements.Count > 0)
                {
                    return AllMeasurements.Max(m => m.RecordedOn);
                }

                return null;
            }
        }

        public virtual List<IMeasurementBase> GetSelectedItems()
        {
            return AllMeasurements.Where(m => m.Selected).ToList();
        }

        /// <summary>
        /// Filters by the runtime type ReferenceMeasurement, not by MeasurementCategory.
        /// </summary>
        public virtual IList<ReferenceMeasurement> References
        {
            get
            {
                return AllMeasurements.OfType<ReferenceMeasurement>().ToList();
            }
        }

        public virtual IList<IMeasurementBase> Tests
        {
            get
            {
                List<IMeasurementBase> retVal = new List<IMeasurementBase>();

                // All test summaries come before all dynamic measurements, each group in
                // AllMeasurements order. The result is not sorted by time.
                retVal.AddRange(AllMeasurements.OfType<TestMeasurementSummary>().ToArray());
                retVal.AddRange(AllMeasurements.OfType<DynamicMeasurement>().ToArray());

                return retVal;
            }
        }

        /// <summary>
        /// A selection is valid if at most one Black and one Red test and at most one Black and one Red reference are selected
        /// </summary>
        /// <returns></returns>
        public virtual bool VerifySelection()
        {
            // Each check counts the selected measurements of one category and channel, and the
            // first count above one returns false. Other categories are not limited, including
            // dynamic measurements with category Undefined. For example, two selected black
            // MTTTest items give false even if nothing else is selected.
            if (AllMeasurements.Count(m => m.MeasurementCategory == MeasurementCategory.MTTTest && m.SensorChannel == SensorChannel.Black && m.Selected) <= 1)
            {
                if (AllMeasurements.Count(m => m.MeasurementCategory == MeasurementCategory.MTTTest && m.SensorChannel == SensorChannel.Red && m.Selected) <= 1)
                {
                    if (AllMeasurements.Count(m => m.MeasurementCategory == MeasurementCategory.MTTReference && m.SensorChannel == SensorChannel.Black && m.Selected) <= 1)
                    {
                        return AllMeasurements.Count(m => m.MeasurementCategory == MeasurementCategory.MTTReference && m.SensorChannel == SensorChannel.Red && m.Selected) <= 1;
                    }

                }
            }
            return false;
        }

        /// <summary>
        /// Must by of type Selected
        /// </summary>
        /// <param name="measurementCategory"></param>
        /// <param name="sensorChannel"></param>
        /// <returns></returns>
        public virtual IMeasurementBase GetSelectedMeasurement(MeasurementCategory measurementCategory, SensorChannel sensorChannel)
        {
            // When several items match, the one last in AllMeasurements order wins, not the latest
            // by RecordedOn. The result is null when none is selected.
            return AllMeasurements.Where(m => m.MeasurementCategory == measurementCategory && m.SensorChannel == sensorChannel && m.Selected).LastOrDefault();
        }

        public virtual IMeasurementBase GetLastMeasurement(MeasurementCategory measurementCategory, SensorChannel sensorChannel, bool recursive)
        {

            IList<IMeasurementBase> measurements;

            // Recursive searches the whole subtree; otherwise only this node's own Measurements
            // are searched.
            if (recursive)
            {
                measurements = AllMeasurements;
            }
            else
            {
                measurements = Measurements;
            }

            // Among matching measurements, picks the one with the greatest RecordedOn.
            return measurements.Where(m => m.MeasurementCategory == measurementCategory && m.SensorChannel == sensorChannel).MaxBy(m => m.RecordedOn);
        }

        public virtual IMeasurementBase SelectLastMeasurement(MeasurementCategory measurementCategory, SensorChannel sensorChannel, bool recursive)
        {
            IMeasurementBase measurement = GetLastMeasurement(measurementCategory, sensorChannel, recursive);
            // Only marks the found measurement. Other selections stay, so callers clear the
            // selection first to keep one item per category and channel.
            if (measurement != null)
            {
                measurement.Selected = true;
            }

            return measurement;
        }

        public virtual bool DeselectAllMeasurements(bool recursive)
        {
            bool retVal = false;

            IList<IMeasurementBase> measurements = null;

            if (recursive)
            {
                measurements = AllMeasurements;
            }
            else
            {
                measurements = Measurements;
            }

            // The cast requires every selected item to be a MeasurementBase. The method returns
            // true only if at least one selection was cleared.
            foreach (IMeasurementBase measurement in measurements.Where(m => m.Selected))
            {
                ((MeasurementBase)measurement).Selected = false;
                retVal = true;
            }

            return retVal;
        }

        public virtual List<IMeasurementBase> GetAllMeasurements()
        {
            List<IMeasurementBase> list = new List<IMeasurementBase>();

            // Nodes come from GetAllChildren, and each one adds its own Measurements list in that
            // order.
            foreach (TreeNode child in GetAllChildren())
            {
                list.AddRange(child.Measurements);
            }

            return list;
        }

        public virtual List<TreeNode> GetAllChildren()
        {
            // Recurse is given EnumerateChildren as the way to reach each node's children.
            return this.Recurse(node => EnumerateChildren(node)).ToList();
        }

        public virtual IEnumerable<TreeNode> EnumerateChildren(TreeNode node)
        {
            // Children.Items is a BindingList of TreeNode, so the cast only changes the static
            // type.
            return node.Children.Items.Cast<TreeNode>();
        }
        public override string ToString()
        {
            // For example, Id 3 and Name "Tank A" give "3. Tank A".
            return this.Id + ". " + this.Name;
        }
    }

    /// <summary>
    /// Wraps the root nodes in a BindingList for data binding. It adds a flattened, cached view of
    /// every node beneath them, used for selection, validation and moving measurements.
    /// </summary>
    public class TreeNodeList
    {
        /// <summary>
        /// The flattened nodes, filled on the first AllItems read.
        /// </summary>
        private IList<TreeNode> _allItems;

        public BindingList<TreeNode> Items { get; private set; }
        /// <summary>
        /// Computed once and kept afterwards. Later edits to Items, a new Set call or newly added
        /// children do not appear here.
        /// </summary>
        public virtual IList<TreeNode> AllItems { get { if (_allItems == null) { _allItems = GetAllItems(); } return _allItems; } }

        public TreeNodeList()
        {
            Set(new List<TreeNode>());
        }

        public TreeNodeList(List<TreeNode> items)
        {
            Set(items);
        }

        /// <summary>
        /// BindingList wraps the given list, so changes through Items also show in the caller's
        /// list, and the reverse is also true.
        /// </summary>
        public void Set(List<TreeNode> items)
        {
            Items = new BindingList<TreeNode>(items);
        }

        /// <summary>
        /// Select the last measurements of the workitems
        /// </summary>
        public void SelectLastMeasurements()
        {
            bool recursive = true;

            // Only depth-1 nodes are processed, each across its whole subtree. Nodes whose subtree
            // has no measurements keep their current selection.
            foreach (TreeNode item in AllItems.Where(t => t.Depth == 1))
            {
                if (item.AllMeasurements.Count() > 0)
                {
                    // Clearing first keeps the four calls below to one selected measurement per
                    // category and channel, which is what VerifySelection accepts.
                    item.DeselectAllMeasurements(recursive);
                    item.SelectLastMeasurement(MeasurementCategory.MTTTest, SensorChannel.Black, recursive);
                    item.SelectLastMeasurement(MeasurementCategory.MTTTest, SensorChannel.Red, recursive);
                    item.SelectLastMeasurement(MeasurementCategory.MTTReference, SensorChannel.Black, recursive);
                    item.SelectLastMeasurement(MeasurementCategory.MTTReference, SensorChannel.Red, recursive);
                }
            }
        }

        /// <summary>
        /// This method checks the current selected items through relationship of only one Black and one Red Test per treeNode.
        /// This method is called after measurement for the selection in the list of Measurements to be verified.
        /// The purpose is also to save the action of following actions
        /// </summary>
        /// <returns></returns>
        public bool VerifySelection()
        {
            bool retVal = true;

            // Having no selected node at all counts as an invalid selection.
            if (GetSelectedItems().Count == 0)
            {
                retVal = false;
            }
            else
            {
                //max one Black and one Red test in whole list per treenode 
                foreach (TreeNode item in GetSelectedItems())
                {
                    // A selected node whose subtree has no measurements fails the whole check.
                    if (item.AllMeasurements.Count() > 0)
                    {
                        retVal = item.VerifySelection();
                    }
                    else
                    {
                        retVal = false;
                    }

                    // Stops at the first failing node, so a later valid node cannot overwrite
                    // false.
                    if (!retVal)
                    {
                        break;
                    }
                }
            }
            return retVal;
        }

        public List<TreeNode> GetSelectedItems()
        {
            // Uses the node's own Selected flag, not the selection of its measurements.
            return AllItems.Where(t => t.Selected).ToList();
        }

        public List<TreeNode> GetLevel1Parents()
        {
            // Both conditions must hold, so depth-1 nodes of other types are left out.
            return AllItems.Where(t => t.Depth == 1 && t.TreeNodeType == TreeNodeType.ParentNode).ToList();
        }

        private List<TreeNode> GetAllItems()
        {
            List<TreeNode> list = new List<TreeNode>();

            foreach (TreeNode treeNode in Items)
            {
                // Each root adds the nodes that GetAllChildren yields for it, in that order.
                list.AddRange(treeNode.GetAllChildren());
            }

            return list;
        }

        public void MoveMeasurement(IMeasurementBase measurement, ITreeNode newParent)
        {
            // The old parent is looked up by the measurement's TreeNodeId in the cached AllItems.
            // A node added after the cache was built is therefore not found.
            ITreeNode old = AllItems.Where(i => i.Id == measurement.TreeNodeId).FirstOrDefault();

            // When no node matches, nothing moves: the measurement is not added to newParent and
            // its TreeNodeId stays the same.
            if (old != null)
            {
                old.Measurements.Remove(measurement);
                newParent.Measurements.Add(measurement);

                // Updated after the list change, so the stored id matches the node whose list now
                // holds the measurement.
                measurement.TreeNodeId = newParent.Id;
            }
        }

        public TreeNodeList Copy()
        {
            // MemberwiseClone is shallow: the copy shares the same Items BindingList, the same
            // nodes and the same cached AllItems list. Selecting or moving measurements through
            // the copy therefore also affects the original.
            return (TreeNodeList)this.MemberwiseClone();
        }
    }
}
