using System.Collections.Generic;

namespace TankTest.Common.Interfaces
{
    /// <summary>
    /// Both nodes and their measurements carry their own Selected flag.
    /// </summary>
    public interface ITreeNode
    {
        int Id { get; set; }
        string Name { get; set; }
        int ParentId { get; set; }
        int Key { get; set; }
        int Order { get; set; } // Order in which element is displayed in the program

        IList<IMeasurementBase> Measurements { get; set; }
        IList<ITankTestDetail> TankTestDetails { get; set; }
        bool Selected { get; set; }
    }
}
