/*
 * Declares value-only enums for system state, resolution, CLIRange, CLMode and tacho measuring
 * range, with no behaviour.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Magnetic_Encoder_Programmer
{
    /// <summary>
    /// Underlying values follow declaration order, so Initialization is 0 and Debug is 12.
    /// </summary>
    public enum SystemStateEnum
    {
        Initialization,
        SingleTurnAngleMode,
        SingleTurnSpeedMode,
        SingleTurnHold,
        SingleTurnReset,
        MultiTurnHold,
        MultiTurnStart,
        MultiTurnConfig,
        MultiTurnConfigEnd,
        MultiTurnReady,
        MultiTurnMode,
        Warning,
        Debug
    }

    /// <summary>
    /// Named steps halve from 4096 to 32, then RES_CUSTOM.
    /// </summary>
    public enum ResolutionRange
    {
        RES_4096,
        RES_2048,
        RES_1024,
        RES_512,
        RES_256,
        RES_128,
        RES_64,
        RES_32,
        RES_CUSTOM
    }

    public enum CLIRange
    {
        CL_4_20,
        CL_0_20
    }

    public enum CLMode
    {
        OFF,
        ABSOLUTE,
        SPEED,
        MULTI_TURN,
        AUTO
    }
    /// <summary>
    /// Named steps halve from 2048 to 16, then TMR_SOFTWARE.
    /// </summary>
    public enum TachoMeasuringRange
    {
        TMR_2048,
        TMR_1024,
        TMR_512,
        TMR_256,
        TMR_128,
        TMR_64,
        TMR_32,
        TMR_16,
        TMR_SOFTWARE
    }



}
