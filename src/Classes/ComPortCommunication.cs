/*
 * Wraps one shared serial port for line-based text exchange. A command is written with a
 * configured suffix, and the data-received handler collects incoming text after removing ESC '['
 * control sequences. writeAndReceive polls a flag that the handler sets, sleeping in 100 ms steps,
 * and gives up with "ERROR" once more than 500 ms have passed. The port object is static and is
 * created in the static constructor. The reply buffer and flag live on the singleton from
 * getInstance, which clears them on every call. connect must open the port before write can return
 * true.
 */
using System;
using System.IO.Ports;
using System.Text.RegularExpressions;
using System.Threading;

namespace SMLogger.Classes
{
    class ComPortCommunication
    {
        public ComPortCommunication()
        {
        }

        //Singleton implementstion
        private static ComPortCommunication instance = null;
        /// <summary>
        /// Static, so every instance shares this one port, though getInstance only ever hands out
        /// one instance.
        /// </summary>
        private static SerialPort currentSerialPort;
        private bool isDataReceived;
        private string lastRecivedData;
        /// <summary>
        /// Running transcript of everything sent and received; the code here appends to it but
        /// never clears it.
        /// </summary>
        public string allExchangeData;

        public static ComPortCommunication getInstance()
        {
            if (instance == null)
            {
                instance = new ComPortCommunication();
            }

            // Every getInstance call clears the pending reply, so taking the instance in the
            // middle of an exchange discards whatever has arrived so far.
            instance.isDataReceived = false;
            instance.lastRecivedData = "";
            return instance;
        }

        static ComPortCommunication()
        {
            currentSerialPort = new SerialPort();
        }


        private string writeSuffix = Properties.Settings.Default.PortWriteSuffix;
        private int boundRate = Properties.Settings.Default.PortBoundRate;
        private int dataBits = Properties.Settings.Default.PortDataBits;
        private Parity parity = Properties.Settings.Default.PortParity;
        private StopBits stopBits = Properties.Settings.Default.PortStopBits;
        /// <summary>
        /// Also used as the port's read and write timeout in connect, and as the limit for the wait
        /// loop in writeAndReceive.
        /// </summary>
        private int timeout = 500; // миллисекунд
        /// <summary>
        /// Poll step of writeAndReceive, and the extra settle time it allows after the first chunk
        /// arrives.
        /// </summary>
        private int receiveTimeout = 100;

        public static string[] getPorts()
        {
            string[] ArrayComPortsNames = SerialPort.GetPortNames();
            return ArrayComPortsNames;
        }

        public bool write(string command)
        {
            // Cleared before sending so that the reply gathered afterwards belongs only to this
            // command.
            lastRecivedData = "";
            isDataReceived = false;

            try
            {
                // WriteLine adds the port's NewLine after the suffix; on a closed port it throws,
                // which is caught and turned into false.
                currentSerialPort.WriteLine(command.Trim() + writeSuffix);
                allExchangeData += command.Trim() + writeSuffix;

            }
            catch
            {
                return false;
            }
            return true;
        }

        public string writeAndReceive(string command)
        {
            int currentWait = 0;
            if (write(command))
            {
                // Trace with the current values: after the fifth sleep currentWait is 500, which
                // is not over 500; after the sixth it is 600, so the longest wait is about 600 ms.
                while (!isDataReceived)
                {
                    Thread.Sleep(receiveTimeout);
                    currentWait += receiveTimeout;
                    if (currentWait > timeout)
                    {
                        return "ERROR";
                    }
                }
                // One more step after the first chunk lets later chunks of the same reply append
                // to lastRecivedData before it is returned.
                Thread.Sleep(receiveTimeout);
            }

            // If write failed, this is the empty string that write set before it tried to send.
            return lastRecivedData;
        }

        public bool connect(string comPortName)
        {
            // Closing first lets the settings below be applied, because SerialPort refuses a
            // PortName change while the port is open.
            if (currentSerialPort.IsOpen)
                currentSerialPort.Close();

            // A blank name returns false and leaves the port closed.
            if (comPortName.Trim() == "")
                return false;

            currentSerialPort.PortName = comPortName;
            currentSerialPort.BaudRate = boundRate;
            currentSerialPort.Parity = parity;
            currentSerialPort.StopBits = stopBits;
            currentSerialPort.DataBits = dataBits;

            currentSerialPort.ReadTimeout = timeout;
            currentSerialPort.WriteTimeout = timeout;

            // Remove before add so repeated connects never attach the handler twice.
            currentSerialPort.DataReceived -= new SerialDataReceivedEventHandler(CurrentSerialPort_DataReceived);
            currentSerialPort.DataReceived += new SerialDataReceivedEventHandler(CurrentSerialPort_DataReceived);

            try
            {
                currentSerialPort.Open();
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Runs on the SerialPort's own event thread while writeAndReceive sleeps. It appends
        /// rather than replaces, so a reply split across several events builds up in full.
        /// </summary>
        private void CurrentSerialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                string received = currentSerialPort.ReadExisting();
                // Matches ESC, '[', any characters outside '@'..'~', then one final character in
                // '@'..'~'; for example "\x1B[32mOK" is cleaned to "OK".
                string pattern = @"\x1B\[[^@-~]*[@-~]"; // Регулярное выражение для поиска ESC-последовательностей

                Regex rgx = new Regex(pattern);
                string cleaned = rgx.Replace(received, "");

                lastRecivedData += cleaned;
                allExchangeData += cleaned;
                isDataReceived = true;
            }
            catch (TimeoutException)
            {
                // A timeout still sets the flag, with an empty reply, so the waiting loop returns
                // "" instead of "ERROR".
                isDataReceived = true;
                lastRecivedData = "";
            }
        }

        public bool isOpen()
        {
            return currentSerialPort.IsOpen;
        }

        /// <summary>
        /// Returns true only when it actually closed an open port.
        /// </summary>
        public bool Close()
        {
            if (currentSerialPort.IsOpen)
            {
                currentSerialPort.Close();
                return true;
            }
            return false;
        }
    }
}
