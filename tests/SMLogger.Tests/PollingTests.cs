/*
 * Drives real polling over the pseudo-terminal and checks three things: what values come out,
 * which requests the slave receives, and what the device logs. Parameters on neighbouring
 * registers are grouped into one request a run, while register 0 and a distant register each get a
 * run of their own. Two devices on one port share one client, which
 * `ModBusDevicesCollection.Disconnect` closes only after both devices are disconnected.
 */
using System.Collections.Generic;
using System.Linq;
using SMLogger.Classes;
using Xunit;

namespace SMLogger.Tests
{
    public class PollingTests : DeviceTest
    {
        [Fact]
        public void AConnectedDevicePollsEachTypeWithOneRequestARunUntilDisconnected()
        {
            // 0xFFFB is -5 as a signed 16-bit value. 0x4049 and 0x0FD0 form the single 3.14159
            // with the high word first. 0xFFFE and 0x7960 form -100000. Registers 22 to 24 hold
            // the date that the test asserts.
            slave.registers[5] = new Dictionary<int, int>() { [10] = 0xFFFB, [11] = 0x4049, [12] = 0x0FD0, [20] = 0xFFFE, [21] = 0x7960, [22] = 0x1801, [23] = 0x1F0C, [24] = 0x2238 };
            ModBusParameter number = parameter(ModBusParameterValueType.Int, 10);
            number.koeff = 10;
            // Int takes 1 register, Float and Long take 2, and DateTime takes 3. So addresses 10
            // to 12 form one run and 20 to 24 another.
            ModBusParameter pi = parameter(ModBusParameterValueType.Float, 11), count = parameter(ModBusParameterValueType.Long, 20), date = parameter(ModBusParameterValueType.DateTime, 22);
            ModBusDevice device = addDevice(5, number, pi, count, date);

            Assert.True(device.connect());
            // `date` is in the last run, so a non-empty value means every run has been read at
            // least once.
            pump(3000, () => date.stringValue != "");
            device.disconnect(true);
            // The request count is taken right after `disconnect`. The count after another 300 ms
            // of pumping must match it, which proves polling stopped.
            int requestsAtStop = slave.requests.Count;
            pump(300);

            // `koeff = 10` scales -5 to -50.
            Assert.Equal(new[] { "-50", 3.14159f.ToString(), "-100000", new System.DateTime(2024, 1, 31, 12, 34, 56).ToString() }, new[] { number.stringValue, pi.stringValue, count.stringValue, date.stringValue });
            // The first request, 2 registers at address 6, is the fixed read `connect()` makes
            // before polling. After it come one request for addresses 10 to 12 and one for 20 to
            // 24.
            Assert.Equal(new[] { (5, 6, 2), (5, 10, 3), (5, 20, 5) }, slave.requests.Take(3));
            Assert.Equal(new[] { "Подключено. Сбор данных начат", "Отключено. Сбор данных окончен" }, log);
            Assert.Equal(ModBusDeviceConnectionStatuses.Disconnected, device.connectionStatus);
            // The count is unchanged, so no request was sent after disconnecting.
            Assert.Equal(requestsAtStop, slave.requests.Count);
        }

        [Fact]
        public void RegisterZeroAndAFarRegisterSharedByTwoParametersAreReadEachInARunOfItsOwn()
        {
            slave.registers[1] = new Dictionary<int, int>() { [0] = 7, [5] = 0x4049, [6] = 0x0FD0 };
            // `far` and `pi` both start at register 5. They share one request of 2 registers, and
            // `far` reads only the first of them.
            ModBusParameter first = parameter(ModBusParameterValueType.Int, 0), far = parameter(ModBusParameterValueType.Int, 5), pi = parameter(ModBusParameterValueType.Float, 5);
            ModBusDevice device = addDevice(1, first, far, pi);

            Assert.True(device.connect());
            pump(2000, () => pi.stringValue != "");
            device.disconnect(true);

            Assert.Equal(new[] { "7", 0x4049.ToString(), 3.14159f.ToString() }, new[] { first.stringValue, far.stringValue, pi.stringValue });
            // Register 0 is not joined with register 5 across the gap, so each gets a request of
            // its own after the connect read at address 6.
            Assert.Equal(new[] { (1, 6, 2), (1, 0, 1), (1, 5, 2) }, slave.requests.Take(3));
        }

        [Fact]
        public void APortThatDoesNotExistDoesNotConnect()
        {
            ModBusDevice device = addDevice(1, parameter(ModBusParameterValueType.Int, 0));
            // No such file exists, so opening the port fails before any request is sent.
            device.comPortName = slave.portName + "-none";

            Assert.False(device.connect());
            // A port that cannot be opened logs only the connection error, with no reconnect
            // attempt.
            Assert.Equal(new[] { "Ошибка подключения" }, log);
            Assert.Equal(ModBusDeviceConnectionStatuses.Disconnected, device.connectionStatus);
        }

        [Fact]
        public void DevicesOnOnePortShareOneClientThatClosesWhenBothAreDisconnected()
        {
            slave.registers[1] = new Dictionary<int, int>() { [0] = 11 };
            slave.registers[2] = new Dictionary<int, int>() { [0] = 22 };
            ModBusParameter first = parameter(ModBusParameterValueType.Int, 0), second = parameter(ModBusParameterValueType.Int, 0);
            ModBusDevice firstDevice = addDevice(1, first), secondDevice = addDevice(2, second);

            Assert.True(firstDevice.connect());
            Assert.True(secondDevice.connect());
            pump(2000, () => first.stringValue != "" && second.stringValue != "");
            firstDevice.disconnect(true);

            Assert.Equal(new[] { "11", "22" }, new[] { first.stringValue, second.stringValue });
            // Both devices have one entry in `connections`, keyed by the port name.
            Assert.Equal(slave.portName, Assert.Single(ModBusDevicesCollection.connections).Key);
            // While the second device is still connected, `Disconnect` leaves the client open and
            // returns false.
            Assert.False(ModBusDevicesCollection.Disconnect(slave.portName));
            secondDevice.disconnect(true);
            Assert.True(ModBusDevicesCollection.Disconnect(slave.portName));
            // The client entry stays in `connections`, closed.
            Assert.False(ModBusDevicesCollection.connections[slave.portName].Connected);
        }
    }
}
