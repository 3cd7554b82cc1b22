// Modbus RTU slave stand-in for the tests: it serves one end of a socat pseudo-terminal pair, and
// the program opens the other, portName. It answers function 03 from the register maps the test
// gives it, one map a slave id, and records every request it gets.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Threading;

namespace SMLogger.Tests
{
    public class TestDevice : IDisposable
    {
        public readonly string portName;
        /// <summary>
        /// Keyed by slave id, then by register address. A missing address reads as 0.
        /// </summary>
        public readonly Dictionary<int, Dictionary<int, int>> registers = new Dictionary<int, Dictionary<int, int>>();
        /// <summary>
        /// Written by the serving thread under a lock on the list. Every frame with a valid CRC is
        /// recorded, even one that gets no answer.
        /// </summary>
        public readonly List<(int slave, int address, int quantity)> requests = new List<(int, int, int)>();
        // A silent device takes requests and answers none.
        public volatile bool silent;

        private readonly Process socat;
        private readonly SerialPort port;
        private readonly Thread thread;
        private volatile bool stopped;

        public TestDevice(string folder)
        {
            // `socat` creates symbolic links at these paths. The program opens `program` as its
            // port name.
            portName = Path.Combine(folder, "program");
            string deviceEnd = Path.Combine(folder, "device");
            // Each `pty` address makes a raw pseudo-terminal with echo off, and socat copies bytes
            // between the pair.
            socat = Process.Start(new ProcessStartInfo("socat", "pty,raw,echo=0,link=" + deviceEnd + " pty,raw,echo=0,link=" + portName) { UseShellExecute = false });
            // Waits at most 100 × 50 ms = 5 s for both links to exist.
            for (int i = 0; i < 100 && !(File.Exists(deviceEnd) && File.Exists(portName)); i++)
                Thread.Sleep(50);
            // The 100 ms read timeout lets the serving loop see `stopped` at least every 100 ms
            // while no bytes arrive.
            port = new SerialPort(deviceEnd) { ReadTimeout = 100 };
            port.Open();
            thread = new Thread(serve) { IsBackground = true };
            thread.Start();
        }

        private void serve()
        {
            // Bytes pile up here until they form a full 8-byte request.
            List<byte> frame = new List<byte>();
            while (!stopped)
            {
                try
                {
                    frame.Add((byte)port.ReadByte());
                }
                catch (TimeoutException)
                {
                    continue;
                }
                if (frame.Count < 8)
                    continue;
                byte[] request = frame.ToArray();
                // The CRC covers the first 6 bytes and is stored low byte first.
                if (crc(request, 6) != (request[6] | request[7] << 8))
                {
                    // On a bad CRC, the window moves forward one byte, so the loop can find the
                    // start of the next frame even after stray bytes.
                    frame.RemoveAt(0);
                    continue;
                }
                frame.Clear();
                int slave = request[0], address = request[2] << 8 | request[3], quantity = request[4] << 8 | request[5];
                lock (requests)
                    requests.Add((slave, address, quantity));
                // The request is recorded before this check, so silent devices, other function
                // codes and unknown slave ids all show up in `requests`.
                if (silent || request[1] != 3 || !registers.ContainsKey(slave))
                    continue;
                List<byte> reply = new List<byte> { (byte)slave, 3, (byte)(2 * quantity) };
                for (int i = 0; i < quantity; i++)
                {
                    // Only the low 16 bits are sent, high byte first, so 0xFFFB goes out as FF FB.
                    registers[slave].TryGetValue(address + i, out int value);
                    reply.Add((byte)(value >> 8));
                    reply.Add((byte)value);
                }
                // The reply's CRC covers every byte before it and is appended low byte first, as
                // in requests.
                int sum = crc(reply.ToArray(), reply.Count);
                reply.Add((byte)sum);
                reply.Add((byte)(sum >> 8));
                port.Write(reply.ToArray(), 0, reply.Count);
            }
        }

        /// <summary>
        /// The standard Modbus CRC-16: start at 0xFFFF and use the reflected polynomial 0xA001.
        /// </summary>
        private static int crc(byte[] data, int length)
        {
            int sum = 0xFFFF;
            for (int i = 0; i < length; i++)
            {
                sum ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                    sum = (sum & 1) != 0 ? sum >> 1 ^ 0xA001 : sum >> 1;
            }
            return sum;
        }

        public void Dispose()
        {
            // `stopped` is set before `Join`, and the loop notices it within one read timeout. The
            // port is closed only after the thread has ended, and then socat is killed, which
            // removes both links.
            stopped = true;
            thread.Join();
            port.Close();
            socat.Kill();
            socat.WaitForExit();
        }
    }
}
