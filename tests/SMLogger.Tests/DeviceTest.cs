/*
 * Base class for the tests that talk to a device over a pseudo-terminal. Its constructor makes a
 * fresh working folder, moves into it and starts a `TestDevice` there. `addDevice` and `parameter`
 * build devices wired to that port, and `pump` lets the devices' dispatcher timers run. `Dispose`
 * has to undo everything in the shared static state: it disconnects the devices and their clients,
 * empties `ModBusDevicesCollection` and removes the folder, or the next test would inherit it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Threading;
using EasyModbus;
using SMLogger.Classes;
using Xunit;

// The tests share ModBusDevicesCollection, Settings.Instance and the working folder.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SMLogger.Tests
{
    /// <summary>
    /// Each test runs in a working folder of its own, beside the test device, and joins the
    /// program's classes as MainWindow does.
    /// </summary>
    public abstract class DeviceTest : IDisposable
    {
        /// <summary>
        /// A random name under the temp directory, so no two tests share files.
        /// </summary>
        protected readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        protected readonly TestDevice slave;
        /// <summary>
        /// Collects each device's `LastErrorText` in the order it is reported. Tests compare the
        /// whole list, so the exact sequence of messages matters.
        /// </summary>
        protected readonly List<string> log = new List<string>();

        protected DeviceTest()
        {
            Directory.CreateDirectory(folder);
            // `Settings.xml`, `devices.xml` and relative CSV names are all resolved against the
            // current directory, which is why the folder is made current.
            Directory.SetCurrentDirectory(folder);
            slave = new TestDevice(folder);
        }

        protected ModBusDevice addDevice(int slaveId, params ModBusParameter[] parameters)
        {
            // An `updateInterval` of 100 ms keeps polling fast enough for waits of a few seconds.
            ModBusDevice device = new ModBusDevice() { name = "Устройство " + slaveId, comPortName = slave.portName, slaveId = (byte)slaveId, updateInterval = 100, parameters = parameters.ToList() };
            // Entries are added under a lock on the list itself.
            device.LastErrorChanged += (sender, e) => { lock (log) log.Add(device.LastErrorText); };
            ModBusDevicesCollection.devices.Add(device);
            return device;
        }

        protected static ModBusParameter parameter(ModBusParameterValueType valueType, int startAddress)
        {
            return new ModBusParameter() { name = "Параметр " + startAddress, valueType = valueType, startAddress = startAddress };
        }

        /// <summary>
        /// Runs the dispatcher, so that the devices' timers tick, until done() holds or the time
        /// is up.
        /// </summary>
        protected static void pump(int milliseconds, Func<bool> done = null)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            DispatcherFrame frame = new DispatcherFrame();
            DispatcherTimer timer = new DispatcherTimer() { Interval = TimeSpan.FromMilliseconds(20) };
            // The `done` check runs only on ticks, every 20 ms. Without a `done`, the frame runs
            // for the full time. Running out of time ends the frame without failing, and the
            // caller's asserts decide.
            timer.Tick += (sender, e) => frame.Continue = DateTime.Now < end && !(done?.Invoke() ?? false);
            timer.Start();
            // This blocks while the dispatcher runs queued work, including the devices' timers,
            // until `Continue` turns false.
            Dispatcher.PushFrame(frame);
            timer.Stop();
        }

        public void Dispose()
        {
            // Every device is disconnected before the shared clients are closed and the list is
            // cleared, so no timer keeps polling a port that is about to disappear.
            foreach (ModBusDevice device in ModBusDevicesCollection.devices)
                device.disconnect(true);
            foreach (ModbusClient client in ModBusDevicesCollection.connections.Values)
                client.Disconnect();
            ModBusDevicesCollection.stopAllConnections();
            ModBusDevicesCollection.devices.Clear();
            slave.Dispose();
            // The process leaves the folder before it is deleted.
            Directory.SetCurrentDirectory(Path.GetTempPath());
            Directory.Delete(folder, true);
        }
    }
}
