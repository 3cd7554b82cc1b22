// Stand-in for the EasyModbus library's ModbusClient, which no package registry here serves:
// Modbus RTU over a serial port, holding only the members SMLogger calls.
using System;
using System.IO.Ports;

namespace EasyModbus
{
    public class ModbusClient
    {
        public enum RegisterOrder { LowHigh, HighLow }

        private System.IO.Ports.SerialPort port;

        public string SerialPort { get; set; }
        public int Baudrate { get; set; } = 9600;
        public Parity Parity { get; set; } = Parity.None;
        public StopBits StopBits { get; set; } = StopBits.One;
        // Milliseconds to wait for a reply.
        public int ConnectionTimeout { get; set; } = 1000;
        // How many times a request that got no reply is sent again.
        public int NumberOfRetries { get; set; } = 3;
        public byte UnitIdentifier { get; set; } = 1;

        public bool Connected { get { return port != null && port.IsOpen; } }

        // Several devices on one port share one client and each calls Connect: an open port stays
        // as it is.
        public void Connect()
        {
            if (Connected)
                return;
            port = new System.IO.Ports.SerialPort(SerialPort, Baudrate, Parity, 8, StopBits);
            port.ReadTimeout = ConnectionTimeout;
            port.WriteTimeout = ConnectionTimeout;
            port.Open();
        }

        public void Disconnect()
        {
            if (Connected)
                port.Close();
        }

        // Function 03. Each register comes back as a signed 16-bit value.
        public int[] ReadHoldingRegisters(int startingAddress, int quantity)
        {
            byte[] request = { UnitIdentifier, 3, (byte)(startingAddress >> 8), (byte)startingAddress, (byte)(quantity >> 8), (byte)quantity, 0, 0 };
            ushort crc = crc16(request, 6);
            request[6] = (byte)crc;
            request[7] = (byte)(crc >> 8);
            for (int attempt = 0; ; attempt++)
            {
                // What is left in the buffer is a late reply to an earlier request.
                port.DiscardInBuffer();
                port.Write(request, 0, request.Length);
                byte[] reply;
                try
                {
                    reply = readExactly(3);
                }
                catch (TimeoutException)
                {
                    if (attempt >= NumberOfRetries)
                        throw;
                    continue;
                }
                bool isException = reply[1] == (3 | 0x80);
                int length = isException ? 5 : 5 + reply[2];
                byte[] frame = new byte[length];
                Array.Copy(reply, frame, 3);
                Array.Copy(readExactly(length - 3), 0, frame, 3, length - 3);
                if (crc16(frame, length - 2) != (frame[length - 2] | frame[length - 1] << 8))
                    throw new InvalidOperationException("Modbus: CRC error");
                if (frame[0] != UnitIdentifier)
                    throw new InvalidOperationException("Modbus: reply from slave " + frame[0]);
                if (isException)
                    throw new InvalidOperationException("Modbus: exception code " + frame[2]);
                if (frame[1] != 3 || frame[2] != 2 * quantity)
                    throw new InvalidOperationException("Modbus: bad reply");
                int[] registers = new int[quantity];
                for (int i = 0; i < quantity; i++)
                    registers[i] = (short)(frame[3 + 2 * i] << 8 | frame[4 + 2 * i]);
                return registers;
            }
        }

        private byte[] readExactly(int count)
        {
            byte[] buffer = new byte[count];
            int read = 0;
            while (read < count)
                read += port.Read(buffer, read, count - read);
            return buffer;
        }

        private static ushort crc16(byte[] data, int length)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < length; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 1) != 0 ? (ushort)(crc >> 1 ^ 0xA001) : (ushort)(crc >> 1);
            }
            return crc;
        }

        // With HighLow, registers[0] is the high word of an IEEE-754 single.
        public static float ConvertRegistersToFloat(int[] registers, RegisterOrder registerOrder)
        {
            return BitConverter.ToSingle(BitConverter.GetBytes((int)ConvertRegistersToLong(registers, registerOrder)), 0);
        }

        // The registers, high word first with HighLow, make one signed integer of their width.
        public static long ConvertRegistersToLong(int[] registers, RegisterOrder registerOrder)
        {
            long value = 0;
            for (int i = 0; i < registers.Length; i++)
            {
                int register = registerOrder == RegisterOrder.HighLow ? registers[i] : registers[registers.Length - 1 - i];
                value = value << 16 | (ushort)register;
            }
            int unused = 64 - 16 * registers.Length;
            return unused > 0 ? value << unused >> unused : value;
        }
    }
}
