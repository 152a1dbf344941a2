/*
 * Read-only contract for a source that supplies a globe position.
 */
using Torrimex.Navsuite.Geo;

namespace Torrimex.Navsuite.Core.DeviceInterfaces
{
    public interface IPositionProvider
    {
		GlobePoint Position
        {
            get;
        }
    }
}
