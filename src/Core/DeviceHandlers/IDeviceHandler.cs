/*
 * Contract for a device handler identified by name and Guid.
 */
using System;

namespace Torrimex.Navsuite.DeviceHandlers
{
    public interface IDeviceHandler
    {
        string Name { get; }

        Guid Guid { get; }
    }
}
