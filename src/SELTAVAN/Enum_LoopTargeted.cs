using System.ServiceProcess;
using LORDETRO;

namespace SELTAVAN
{
    /// <summary>
    /// Defines the possible Loop Targets for autotuning
    /// </summary>
    public enum Enum_LoopTargeted
    {
        /// <summary>
        /// The members are numbered implicitly from 0 in declaration order. Inserting or reordering
        /// members changes the numeric values.
        /// </summary>
        CurrentAroundVoltage,
        VelocityAroundCurrent,
        PositionAroundCurrent,
        PositionAroundVelocity
    }
}
