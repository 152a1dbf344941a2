/*
 * Names the two modes the device layer can run in: simulated or live.
 */
namespace Torrimex.Navsuite.DeviceHandlers
{
    [global::System.Reflection.Obfuscation(Feature = "renaming")]
    public enum NavDevicesModeEnum
    {
        SimulatorMode,

        LiveMode
    }

}
