using Torrimex.Navsuite.VoyageControl;
using Torrimex.Navsuite.CommandQueue;

namespace Torrimex.Navsuite.Core
{
    /// <summary>
    /// Used by route local menu command.
    /// </summary>
    [global::System.Reflection.Obfuscation(Feature = "renaming")]
    public enum WaypointRefAction
    {
        Retrieve,
        Unlink
    }
}
