/*
 * Read-only contract for a source that supplies a heading angle.
 */
using Torrimex.Navsuite.Geo;

namespace Torrimex.Navsuite.Core.DeviceInterfaces
{
    public interface IHeadingProvider
    {
        Angle Heading
        {
            get;
        }
    }
}
