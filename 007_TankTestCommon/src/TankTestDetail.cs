/*
 * A data record for one tank test on a tree node. It holds flags for a finished test mode and leak
 * simulator use, and paired before and after integer readings of tank diameter, liquid height,
 * water height and depression. It also holds black and red RMS values for the reference and the
 * test, and TankNodeId and TankNodeName link it to its node.
 */
using TankTest.Common.Interfaces;

namespace TankTest.Common
{
    public class TankTestDetail : ITankTestDetail
    {

        public virtual int Id { get; set; }
        public virtual int TankNodeId { get; set; }
        public virtual string TankNodeName { get; set; }

        public virtual bool TankTestModeFinished { get; set; }
        public virtual bool LeakSimulatorUsed { get; set; } //measurement type

        public virtual int TankDiameterBefore { get; set; }
        public virtual int TankDiameterAfter { get; set; }
        public virtual int LiquidHeightBefore { get; set; }
        public virtual int LiquidHeightAfter { get; set; }
        public virtual int WaterHeightBefore { get; set; }
        public virtual int WaterHeightAfter { get; set; }
        public virtual int DepressionBefore { get; set; }
        public virtual int DepressionAfter { get; set; }

        public virtual double RefRmsBlack { get; set; }
        public virtual double RefRmsRed { get; set; }
        public virtual double TestRmsBlack { get; set; }
        public virtual double TestRmsRed { get; set; }

    }
}
