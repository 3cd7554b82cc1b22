/*
 * Names the three connection states a device can be in.
 */
namespace SMLogger.Classes
{
    public enum ModBusDeviceConnectionStatuses { Disconnected, Connected, AwaitReconnect }
}
