namespace TankTest.Common.Interfaces
{
    public interface ITankTestDetail
    {
        int Id { get; set; }
        int TankNodeId { get; set; }
        // this is a reference to the tank node in the tree, 
        // which might be deleted.. we store the name in that case
        string TankNodeName { get; set; }
        bool TankTestModeFinished { get; set; }
        bool LeakSimulatorUsed { get; set; }
        /// <summary>
        /// Each tank quantity is stored as an integer Before/After pair; the units are not given.
        /// </summary>
        int TankDiameterBefore { get; set; }
        int TankDiameterAfter { get; set; }
        int LiquidHeightBefore { get; set; }
        int LiquidHeightAfter { get; set; }
        int WaterHeightBefore { get; set; }
        int WaterHeightAfter { get; set; }
        int DepressionBefore { get; set; }
        int DepressionAfter { get; set; }
        /// <summary>
        /// RMS values are double here but float in IMeasurementBase.
        /// </summary>
        double RefRmsBlack { get; set; }
        double RefRmsRed { get; set; }
        double TestRmsBlack { get; set; }
        double TestRmsRed { get; set; }
    }
}
