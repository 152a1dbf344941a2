/*
 * Shared enumerations for bearing display, GPS fix quality and position status.
 */
namespace Torrimex.Navsuite.Common
{
    public enum BearingMode
    {
        None,
        True,
        Magnetic
    }

    public enum GPSQuality
    {
        /// <summary>
        /// Invalid is -1, so NoFix is 0 and ValidPrecise is 4.
        /// </summary>
        Invalid = -1,
        NoFix,
        Valid,
        ValidPreciseHAccOnly,
        ValidPreciseHAcc,
        ValidPrecise
    }

    public enum PositionStatus
    {
        Unavailable,
        None,
        InvalidFix,
        Unreliable,
        Valid
    }
}
