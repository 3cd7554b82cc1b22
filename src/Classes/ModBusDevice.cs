/*
 * Polls one Modbus slave on a serial port and logs its parameters to a daily CSV file. connect
 * opens that port's shared client through ModBusDevicesCollection and probes two registers
 * starting at address 6. It then groups the parameters' registers into contiguous runs and starts
 * dispatcherTimer; each tick reads every run, hands each parameter its slice and writes a CSV row
 * on a separate thread. A failed read calls reconnect, which stops polling and arms
 * reconnectTimer; each of its ticks calls connect again until it succeeds or reconnectFailures
 * passes maxReadErrors. LastErrorText changes go only to LastErrorChanged, while isConnected
 * changes go to ConnectionStatusChanged and PropertyChanged.
 */
using System.ComponentModel;
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Threading;
using System.IO.Ports;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Threading;
using System.Windows.Documents;
using System.Windows;
using System.Xml.Serialization;
using System.Linq;

namespace SMLogger.Classes
{
    [Serializable]
    public class ModBusDevice : INotifyPropertyChanged
    {
        public string name { set; get; }     

        private bool isBusy = false;

        [NonSerialized] private byte _slaveId = 1;
        public string comPortName { set; get; }
        public int boudRate { set; get; } = 9600;
        /// <summary>
        /// Because the value is a byte, only 0 can be out of range here, and it is raised to 1.
        /// </summary>
        public byte slaveId
        {
            set
            {
                if (value < 1)
                    value = 1;
                if (value > 255)
                    value = 255;
                _slaveId = value;
            }
            get
            {
                return _slaveId;
            }
        }

        [XmlIgnore] private int _updateInterval = 1000;
        [XmlIgnore] private int _reconnectInterval = 5000;

        //путь к файлу лога. Пустой если не используется
        public string logFileName { set; get; } = "";
        /// <summary>
        /// Values under 100 ms are raised to 100, so 50 becomes 100. connect copies this into
        /// dispatcherTimer, so a change takes effect at the next connect.
        /// </summary>
        public int updateInterval
        {
            set
            {
                if (value < 100)
                    value = 100;
                _updateInterval = value;
            }
            get
            {
                return _updateInterval;
            }
        }


        /// <summary>
        /// Values under 200 ms are raised to 200. reconnect copies this into reconnectTimer each
        /// time it arms the timer.
        /// </summary>
        public int reconnectInterval
        {
            set
            {
                if (value < 200)
                    value = 200;
                _reconnectInterval = value;
            }
            get
            {
                return _reconnectInterval;
            }
        }


        [XmlIgnore] private string _LastErrotText = "";
        /// <summary>
        /// The setter goes through NotifyPropertyChanged, which for this name raises only
        /// LastErrorChanged and never PropertyChanged.
        /// </summary>
        [XmlIgnore] public string LastErrorText {
            get
            {
                return _LastErrotText;
            }
            set
            {
                _LastErrotText = value;
                NotifyPropertyChanged(nameof(LastErrorText));
            }
        }
        //Проблема, когда NotifyPropertyChanged выходит за пределы INotifyPropertyChanged
        //Решение: пробросить событие в виде любого типа для обработчика. NotifyPropertyChanged или void LastErrorChanged для примера ниже
        public event PropertyChangedEventHandler LastErrorChanged;


        //детальная настройка
        public List<ModBusParameter> parameters { set; get; } = new List<ModBusParameter>();

        /// <summary>
        /// A DispatcherTimer ticks on the dispatcher of the thread that created it, so both polling
        /// reads and reconnect attempts run on that thread.
        /// </summary>
        public DispatcherTimer dispatcherTimer = new DispatcherTimer();
        public DispatcherTimer reconnectTimer = new DispatcherTimer();


        /// <summary>
        /// Number of reconnect attempts allowed before reconnectTimer_Tick gives up; it also gates
        /// read's call to reconnect.
        /// </summary>
        public int maxReadErrors = 3;

        public event PropertyChangedEventHandler PropertyChanged;
        public event PropertyChangedEventHandler ConnectionStatusChanged;

        /// <summary>
        /// Routing: LastErrorText goes to LastErrorChanged and returns early. isConnected goes to
        /// ConnectionStatusChanged and then to PropertyChanged. Every other name, including "",
        /// goes to PropertyChanged only.
        /// </summary>
        void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (propertyName != null)
            {
                switch (propertyName)
                {

                    case (nameof(LastErrorText)):
                        LastErrorChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
                        return;
                    case (nameof(isConnected)):
                        ConnectionStatusChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
                        break;
                }
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        
        [NonSerialized] private bool _isConnected = false;
        [NonSerialized] private ModBusDeviceConnectionStatuses _connectionStatus;

        //Доступные Com-порты
        [XmlIgnore] public static List<string> activeComPorts { get { return System.IO.Ports.SerialPort.GetPortNames().ToList<string>(); } }
        [XmlIgnore] public List<int> availablePortSpeeds { get { return new List<int>(){300, 600, 2400, 4800, 9600, 19200 }; } }

        [XmlIgnore] public bool isConnected { set { _isConnected = value; NotifyPropertyChanged(); } get { return _isConnected; } }
        [XmlIgnore] public ModBusDeviceConnectionStatuses connectionStatus
        {
            set
            {
                _connectionStatus = value;
                // An empty name tells bindings that all properties changed, so
                // connectionStatusText refreshes along with the status.
                NotifyPropertyChanged("");
            }
            get
            {
                return _connectionStatus;
            }
        }

        [XmlIgnore] public string connectionStatusText
        {
            get
            {
                // Any status not listed, including a default value that was never set, shows the
                // error text.
                switch (connectionStatus)
                {
                    case ModBusDeviceConnectionStatuses.Connected:
                        return "Подключено";
                    case ModBusDeviceConnectionStatuses.Disconnected:
                        return "Отключено";
                    case ModBusDeviceConnectionStatuses.AwaitReconnect:
                        return "Восстановление";
                    default:
                        return "Ошибка";
                }
            }
        }

        public bool connect()
        {
            try
            {
                // Reuses the port's client if one exists, so devices on the same port share one
                // connection.
                isConnected = ModBusDevicesCollection.Connect(comPortName, boudRate);
                if (isConnected)
                {
                    // Probe read: read returns an empty array on any failure, and that empty
                    // result is what marks the device unusable here.
                    int[] i = read(6, 2);
                    if (i.Count() == 0)
                        disconnect();
                }
                else
                {
                    LastErrorText = "Ошибка подключения";
                    // The collection refuses to close the port while another listed device on it
                    // is still connected, so a shared port stays open for that device.
                    ModBusDevicesCollection.Disconnect(comPortName);
                    connectionStatus = ModBusDeviceConnectionStatuses.Disconnected;
                    isConnected = false;
                }
                
                //Обрабатываем успешности соединения
                if (isConnected)
                {             
                    // Rebuilt on every connect, so parameters added or edited while disconnected
                    // are picked up.
                    PrepareReadSeq();

                    // Only detaches the reconnect handler; when connect succeeds inside a
                    // reconnect tick, reconnectTimer_Tick stops the timer itself.
                    reconnectTimer.Tick -= new EventHandler(reconnectTimer_Tick);

                    dispatcherTimer.Interval = new TimeSpan(0, 0, 0, 0, updateInterval);
                    // Removing before adding keeps exactly one tick handler across repeated
                    // connects.
                    dispatcherTimer.Tick -= new EventHandler(dispatcherTimer_Tick);
                    dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);

                    dispatcherTimer.Start();
                    LastErrorText = "Подключено. Сбор данных начат";
                    connectionStatus = ModBusDeviceConnectionStatuses.Connected;
                }
            }
            catch
            {
                // Any exception from the probe or the timer setup leaves the device reported as
                // disconnected.
                LastErrorText = "Ошибка чтения данных при запуске";
                isConnected = false;
                connectionStatus = ModBusDeviceConnectionStatuses.Disconnected;
            }
            return isConnected;
        }

        /// <summary>
        /// Stops polling but leaves the shared Modbus client open. With stopReconnection false, as
        /// reconnect calls it, the reconnect timer and the failure count survive. Returns false
        /// only if the inner steps threw.
        /// </summary>
        public bool disconnect(bool stopReconnection = false)
        {
            try
            {
                try
                {
                    isConnected = false;
                    connectionStatus = ModBusDeviceConnectionStatuses.Disconnected;

                    dispatcherTimer.Tick -= new EventHandler(dispatcherTimer_Tick);
                    dispatcherTimer.Stop();

                    if (stopReconnection)
                    {
                        // Reset so that a later manual connect starts counting attempts from zero.
                        reconnectFailures = 0;
                        reconnectTimer.Tick -= new EventHandler(reconnectTimer_Tick);
                        reconnectTimer.Stop();

                        LastErrorText = "Отключено. Сбор данных окончен";
                    }

                    return true;
                }
                catch
                {
                    isConnected = false;
                    connectionStatus = ModBusDeviceConnectionStatuses.Disconnected;

                    dispatcherTimer.Stop();

                    reconnectTimer.Tick -= new EventHandler(reconnectTimer_Tick);
                    reconnectTimer.Stop();

                    return false;
                }
            }
            catch
            {
                return false;
            }
        }
        
        //Переподключение
        private int reconnectFailures;
        
        /// <summary>
        /// Counts one attempt per call and re-arms reconnectTimer while the count is at most
        /// maxReadErrors. With maxReadErrors 3, calls 1 to 3 arm the timer and call 4 only
        /// disconnects. The timer keeps running, and reconnectTimer_Tick stops it on its next
        /// failure.
        /// </summary>
        public void reconnect()
        {
            if (disconnect())
            {
                reconnectFailures += 1;
                if (reconnectFailures <= maxReadErrors)
                {
                    LastErrorText = "Попытка подключения " + reconnectFailures.ToString() + " из " + maxReadErrors.ToString();
                    connectionStatus = ModBusDeviceConnectionStatuses.AwaitReconnect;
                    reconnectTimer.Interval = new TimeSpan(0, 0, 0, 0, reconnectInterval);
                    reconnectTimer.Tick -= new EventHandler(reconnectTimer_Tick);
                    reconnectTimer.Tick += new EventHandler(reconnectTimer_Tick);
                    reconnectTimer.Start();
                }
            }
        }


        //Чтение данных
        private int[] read(int startAddress, int quantity)
        {
            // Returned unchanged, and therefore empty, when not connected, when comPortName is
            // empty, or when the read throws.
            int[] readValues = new int[0];

            //Если мы соединены, то можно читать
            if (isConnected)
                try
                {
                    if (comPortName != "")
                    {
                        // One client serves every device on the port, so this device's slave id
                        // must be set before each read.
                        ModBusDevicesCollection.connections[comPortName].UnitIdentifier = slaveId;
                        readValues = ModBusDevicesCollection.connections[comPortName].ReadHoldingRegisters(startAddress, quantity);

                        return readValues;
                    }
                }
                catch 
                {                 
                    // While a reconnect is pending, as during the probe read inside a reconnect
                    // tick, errors are not passed to reconnect, so only the tick counts attempts.
                    if (connectionStatus != ModBusDeviceConnectionStatuses.AwaitReconnect)
                    {
                        LastErrorText = "Ошибка чтения данных c устройства";
                        if (reconnectFailures <= maxReadErrors)
                            reconnect();
                    }                        
                }
            
            return readValues;        
        }
       
        //последовательности для чтения из ModBus. нужно для оптимизации кол-ва запросов overloadread
        private List<List<int>> secRead = new List<List<int>>();
        /// <summary>
        /// Worked example: a Float at 10 (registers 10 and 11), an Int at 12 and a Float at 20 give
        /// the sorted addresses 10, 11, 12, 20, 21. These form the runs [10, 11, 12] and [20, 21],
        /// so two requests replace three. With no parameters, secRead gets one empty run, which
        /// readAllParameters skips.
        /// </summary>
        private void PrepareReadSeq()
        {
            secRead.Clear();
            List<int> allAddressesToRead = new List<int>();
            foreach (ModBusParameter param in parameters)
            {
                int startAddress = param.startAddress;
                int quantity = param.getReadQuantity();
                for (int i = 0; i < quantity; i++)
                {
                    allAddressesToRead.Add(startAddress + i);
                }
            }
            allAddressesToRead.Sort();
            
            int prevAddress = 0;
            List<int> currChunk = new List<int>();
            // A register shared by two parameters is read once, so both stay in one run.
            foreach (int addr in allAddressesToRead.Distinct())
            {
                // An empty run takes the first address.
                if(currChunk.Count == 0)
                {
                    currChunk.Add(addr);
                }
                else
                {
                    // After Distinct the step is at least 1, so any larger gap closes the current
                    // run and starts a new one.
                    if(addr - prevAddress == 1)
                    {
                        currChunk.Add(addr);
                    }
                    else
                    {
                        secRead.Add(currChunk);
                        currChunk = new List<int>();
                        currChunk.Add(addr);
                    }
                }
                prevAddress = addr;
            }
            // The last run is still open when the loop ends, so it is added here.
            secRead.Add(currChunk);
        }


        //Чтение значений всех параметров устройства
        private void readAllParameters()
        {
            // One request per run. A failed read returns an empty array and leaves every parameter
            // in that run with its previous value.
            foreach (var adrs in secRead)
            {
                if (adrs.Count > 0)
                {
                    int startFrom = adrs[0];
                    int quantity = adrs.Count;
                    
                    int[] values = read(startFrom, quantity);
                    if (values.Length > 0)
                    {
                        foreach (ModBusParameter parameter in parameters)
                        {
                            // A parameter belongs to the run that holds its start address. Runs
                            // include all of its registers, so its whole slice lies inside this
                            // run; a start of 12 in a run from 10 takes values[2] onward.
                            if (adrs.IndexOf(parameter.startAddress) != -1)
                            {
                                int startFromArr = parameter.startAddress - startFrom;
                                int getQuantityForParam = parameter.getReadQuantity();
                                int[] forValue = new int[getQuantityForParam];
                                Array.Copy(values, startFromArr, forValue, 0, getQuantityForParam);
                                parameter.setValue(forValue);
                                
                            }
                        }
                    }
                }
            }
        }

        //Формирование csv-файла
        private void WriteToCSV()
        {
            // Called on a new thread by each tick. It writes one row of the parameters marked
            // writeToFile, preceded by a header row when the day's file does not exist yet.
            if (isConnected)
            {               
                // One file per day: logFileName plus the date, e.g. "log_20240131.csv" style, in
                // the working directory unless logFileName is a full path.
                string fileName = logFileName + "_" + DateTime.Now.Date.ToString("yyyyMMdd") + ".csv";
                try
                {
                    //Если включена запись
                    if (logFileName != "")
                    {
                        string path = Directory.GetCurrentDirectory();
                        StringBuilder data = new StringBuilder();

                        //Если файла нет, то первая строчка должна быть с названиями колонок
                        if (!File.Exists(fileName))
                        {
                            List<string> csvHeaderInfo = new List<string>();
                            csvHeaderInfo.Add("date/time");
                            foreach (ModBusParameter parameter in parameters)
                            {
                                //если пвраметр записывается в файл
                                if (parameter.writeToFile)
                                    csvHeaderInfo.Add(parameter.name);
                            }
                            data.AppendLine(string.Join(";", csvHeaderInfo));
                        }

                        //Далее записываем данные
                        List<string> csvContentInfo = new List<string>();
                        // Row layout is the timestamp followed by each logged value, separated by
                        // ';' in the same order as the header columns.
                        csvContentInfo.Add(DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss.fff"));
                        foreach (ModBusParameter parameter in parameters)
                        {
                            if (parameter.writeToFile)
                                csvContentInfo.Add(parameter.stringValue);
                        }

                        data.AppendLine(string.Join(";", csvContentInfo));

                        //Добавляем строчку в конец файла
                        File.AppendAllText(Path.Combine(path, fileName), data.ToString(), Settings.Instance.getFileEncoding());
                    }
                }
                catch
                {
                    // Any failure, such as the file being held by another process, only sets the
                    // message, and that row is dropped.
                    LastErrorText = "Не удалось записать данные в файл: " + fileName + ". Возможно файл занят другим процессом!";

                }
            }
               
        }

        //Событие обновления данных с устройства
        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            //Если обработка подключения идет, то ничего не делать
            if (isBusy)
                return;
            // Reading finishes on the timer's thread before the writer thread starts, so the row
            // is built from the values just read.
            try
            {
                readAllParameters();
                Thread WriteThread = new Thread(WriteToCSV);
                WriteThread.Start();
            }
            finally
            {
                isBusy = false;
            }
        }

        //Событие переподключения
        private void reconnectTimer_Tick(object sender, EventArgs e)
        {
            // Success stops the timer and reports how many reconnect calls it took before the
            // count is reset.
            if (connect())
            {
                reconnectTimer.Stop();
                LastErrorText = "Подключение восстановлено через " + reconnectFailures.ToString() + " " + Helpers.Sklonenie(reconnectFailures, "попытку", "попытки", "попыток");
                reconnectFailures = 0;
            }                
            else
                if (reconnectFailures > maxReadErrors)
                {
                    reconnectTimer.Stop();
                    LastErrorText = "Остановка после " + maxReadErrors.ToString() + " " + Helpers.Sklonenie(maxReadErrors, "неудачной", "неудачных", "неудачных") + " " + Helpers.Sklonenie(maxReadErrors, "попытки", "попыток", "попыток")  + " подключения";
                    reconnectFailures = 0;
                }
                else
                    reconnect();
        }
    }
}
