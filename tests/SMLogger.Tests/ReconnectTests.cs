/*
 * Checks how a device recovers from read errors. A failed read puts it into `AwaitReconnect` and
 * it retries after `reconnectInterval`. A success resets the count, and when `maxReadErrors`
 * retries all fail the device stops for good. The logged messages and the request counts show each
 * step, including that no request goes out once the device has stopped or is still waiting.
 */
using System.Collections.Generic;
using SMLogger.Classes;
using Xunit;

namespace SMLogger.Tests
{
    public class ReconnectTests : DeviceTest
    {
        [Fact]
        public void AReadErrorReconnectsUpToTheCountThenStops()
        {
            slave.registers[1] = new Dictionary<int, int>() { [0] = 1 };
            ModBusParameter value = parameter(ModBusParameterValueType.Int, 0);
            ModBusDevice device = addDevice(1, value);
            // As MainWindow sets them from the Settings tab. The interval is longer than a failing
            // read (4 tries of 500 ms): Mono's DispatcherTimer, unlike WPF's, queues the ticks
            // that come while a handler blocks and runs them even after Stop().
            device.maxReadErrors = 2;
            device.reconnectInterval = 3000;

            Assert.True(device.connect());
            pump(2000, () => value.stringValue == "1");
            // A silent slave still records requests but sends no reply, so reads time out.
            slave.silent = true;
            pump(4000, () => device.connectionStatus == ModBusDeviceConnectionStatuses.AwaitReconnect);
            Assert.Equal(ModBusDeviceConnectionStatuses.AwaitReconnect, device.connectionStatus);

            // The new value proves that the reading after reconnecting is fresh, not a value left
            // over from before.
            slave.registers[1][0] = 2;
            slave.silent = false;
            pump(5000, () => value.stringValue == "2");
            Assert.Equal(ModBusDeviceConnectionStatuses.Connected, device.connectionStatus);

            slave.silent = true;
            // Two waits of 3000 ms plus several failing reads can add up to well over ten seconds,
            // hence the long limit.
            pump(25000, () => log.Contains("Остановка после 2 неудачных попыток подключения"));
            // After the stop message no timer may poll again, so the count must hold through 4000
            // more ms of pumping.
            int requests = slave.requests.Count;
            pump(4000);

            // After one reconnect succeeds, "Попытка подключения 1 из 2" appears again, so the
            // attempt count starts over after a success. With two retries, the second failure ends
            // in the stop message, not a third attempt.
            Assert.Equal(new[] {
                "Подключено. Сбор данных начат",
                "Ошибка чтения данных c устройства", "Попытка подключения 1 из 2",
                "Подключено. Сбор данных начат", "Подключение восстановлено через 1 попытку",
                "Ошибка чтения данных c устройства", "Попытка подключения 1 из 2", "Попытка подключения 2 из 2",
                "Ошибка чтения данных c устройства", "Остановка после 2 неудачных попыток подключения" }, log);
            Assert.Equal(ModBusDeviceConnectionStatuses.Disconnected, device.connectionStatus);
            Assert.Equal(requests, slave.requests.Count);
        }

        [Fact]
        public void AProbeThatFailsAtTheFirstConnectWaitsTheIntervalBeforeTryingAgain()
        {
            // The slave is silent from the start, so the read made during `connect()` already
            // fails.
            slave.silent = true;
            ModBusDevice device = addDevice(1, parameter(ModBusParameterValueType.Int, 0));
            device.reconnectInterval = 3000;

            // `connect()` returns false even though the port opened, because its first read
            // failed.
            Assert.False(device.connect());
            int requests = slave.requests.Count;
            pump(2500);

            // The "из 3" comes from the default `maxReadErrors`, which this test leaves unchanged.
            Assert.Equal(new[] { "Ошибка чтения данных c устройства", "Попытка подключения 1 из 3" }, log);
            // Within 2500 ms, shorter than the 3000 ms interval, no retry request is sent.
            Assert.Equal(requests, slave.requests.Count);
        }
    }
}
