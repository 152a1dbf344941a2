/*
 * Read-only contract for a source that supplies a ground vector.
 */
using Torrimex.Navsuite.Geo;

namespace Torrimex.Navsuite.Core.DeviceInterfaces
{
    public interface IGroundVectorProvider
    {
		Vector GroundVector
        {
            get;
        }
    }
}
