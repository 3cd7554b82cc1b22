/*
 * Holds one Modbus client per serial port name, shared by every device on that port, together with
 * the list of devices. Connect creates and configures a client the first time a port name is seen
 * and then connects it. Later calls reuse that client, so a different baud rate for a known port
 * is not applied. Disconnect closes a port's client only when no listed device on that port is
 * flagged as connected.
 */
using EasyModbus;
using System.Collections.Generic;
using System.IO.Ports;
using System.Resources;
using System.Xml.Serialization;

namespace SMLogger.Classes
{
    [System.Serializable]
    public static class ModBusDevicesCollection
    {
        //устройства привязаны к Com портам, соединения хранятся в static ключ-значение
        //ключ - имя порта
        //значение - Modbus  соединение
        public static Dictionary<string, ModbusClient> connections = new Dictionary<string, ModbusClient>();
        public static List<ModBusDevice> devices { set; get; } = new List<ModBusDevice>();

        public static void stopAllConnections()
        {
            // Replaces the map without calling Disconnect on the clients it held.
            connections = new Dictionary<string, ModbusClient>();
        }

        public static bool Connect(string comPortName, int boudRate)
        {
            bool isConnected = false;
            if (!connections.ContainsKey(comPortName))
            {
                connections.Add(comPortName, new ModbusClient());
                connections[comPortName].SerialPort = comPortName;
                connections[comPortName].Baudrate = boudRate;
                connections[comPortName].StopBits = Properties.Settings.Default.PortStopBits;
                connections[comPortName].Parity = Properties.Settings.Default.PortParity;
                connections[comPortName].ConnectionTimeout = 500;
                // These settings are applied only when the client is first created for this port
                // name.
                connections[comPortName].NumberOfRetries = 3;
            }
            try
            {
                connections[comPortName].Connect();
                // The result is the client's own Connected flag, and any exception counts as not
                // connected.
                isConnected = connections[comPortName].Connected;
            }
            catch
            {
                isConnected = false;
            }
           return isConnected;
        }

        public static bool Disconnect(string comPortName)
        {
            for(int i = 0; i < devices.Count; i++)
            {
                if(devices[i].isConnected)
                {
                    if(devices[i].comPortName == comPortName)
                    {
                        return false;
                    }
                }
            }

            // Throws KeyNotFoundException if this port name was never passed to Connect.
            connections[comPortName].Disconnect();
            return true;
        }

        public static bool disconnect()
        {
            return false;
        }
    }
}
