/*
 * Hosts the main window that keeps the shared device list in ModBusDevicesCollection and drives
 * data collection from it. The grid, the menus and the file commands all change that one static
 * list, and each change is followed by dgDevices.Items.Refresh() so the grid re-reads it.
 * Collection is started and stopped by one toggle, mnuStartStopCollectData_Click, whose branch is
 * picked by isDataCollecting. That flag is also reset from device events through
 * deviceConnectionStatusChanged. Device errors, Settings errors and user actions all reach the
 * same rich-text log through logData. Handlers that edit the list or open a file first call the
 * toggle to stop a running collection.
 */
using EasyModbus;
using Microsoft.Win32;
using SMLogger.Classes;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml.Serialization;

namespace SMLogger
{
    /// <summary>
    /// Логика взаимодействия для MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// The window's own view of whether collection is running. It selects the branch of the
        /// start/stop toggle, so it must match the devices' state. It is set by that toggle and
        /// recomputed by deviceConnectionStatusChanged.
        /// </summary>
        private bool isDataCollecting;
        string lastLogMessage = "";
        DispatcherTimer dispatcherTimer = new DispatcherTimer();

        public MainWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each click creates a new non-modal window, so several log windows can be open at once.
        /// </summary>
        private void btnOpenLogger_Click(object sender, RoutedEventArgs e)
        {
            wndLog wLog = new wndLog();
            wLog.Show();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            isDataCollecting = false;
            // A fresh document must exist before the first logData call, because logData appends
            // paragraphs to tbxLog.Document.
            tbxLog.Document = new FlowDocument();

            logData("Приложение запущено");

            // The widgets tab is taken out of tcMain at startup. showWidgets still fills
            // wpnWidgetsPanel whenever collection starts.
            tcMain.Items.Remove(timWidgets);
            // Subscribed before the saved file is loaded, so any LastError raised from here on is
            // written to the log.
            Settings.Instance.LastErrorChanged += OnSettingsLastErrorChanged;

            //Загружаем последний документ, который был в работе с настройками
            if (Classes.Settings.Instance.openFileOnStart)
            {
                // An empty lastFileName means no file is remembered. LastOpenFileClean_Click
                // clears it, which turns off this auto-load.
                if (Classes.Settings.Instance.lastFileName!="")
                {
                    LoadFileWithSettings(Classes.Settings.Instance.lastFileName);

                    //Если установлен флаг старта сбора данных вместе с программой, то запускаем
                    if (Classes.Settings.Instance.startDataCollectingOnStart)
                    {
                        // Auto-start happens only after a file load was attempted; if loading
                        // failed the device list is left unchanged, and start will
                        // report no connected devices.
                        mnuStartStopCollectData_Click(null, null);
                    }
                }
            }

            // The grid is bound to the shared static list after any auto-load. Later changes reach
            // the screen only through the Items.Refresh() calls made by each handler that edits
            // the list.
            dgDevices.ItemsSource = ModBusDevicesCollection.devices;
            timDevices.IsSelected = true;
        }

        /// <summary>
        /// Сообщения об ошибке протекают в лог
        /// </summary>
        private void OnSettingsLastErrorChanged(object sender, EventArgs e)
        {
            logData(Classes.Settings.Instance.LastError);
        }

        /// <summary>
        /// Завершает чтение данных в случае, если все устройства отключены
        /// </summary>
        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            // Becomes true if at least one device reports isConnected. The loop does not stop
            // early, but the result is the same.
            bool flag = false;
            foreach (ModBusDevice dev in ModBusDevicesCollection.devices)
            {
                if (dev.isConnected)
                {
                    flag = true;
                }
            }

            if (!flag)
            {
                // The toggle takes whichever branch isDataCollecting selects, so this stops
                // collection only while that flag is true.
                mnuStartStopCollectData_Click(null, null);
                logData("Аварийное завершение чтения данных");
                
            }


        }

        #region Помощники

        /// <summary>
        /// Replaces the whole device list with the List&lt;ModBusDevice&gt; read from an XML file,
        /// in the same shape that mnuSave_Click and mnuSaveAs_Click write. Errors are logged and
        /// never rethrown, so callers such as mnuOpen_Click never see a load failure in their own
        /// catch.
        /// </summary>
        private void LoadFileWithSettings(string filePath)
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(List<ModBusDevice>));
                List<ModBusDevice> devices;
                // FileMode.Open throws if the file does not exist. The catch below then logs the
                // failure and leaves the list unchanged.
                using (System.IO.FileStream fileStream = new System.IO.FileStream(filePath, System.IO.FileMode.Open))
                    devices = serializer.Deserialize(fileStream) as List<ModBusDevice>;

                // The file is read in full before the list is cleared, so a file that fails to
                // parse leaves the device list as it was, and the catch only logs.
                ModBusDevicesCollection.devices.Clear();
                ModBusDevicesCollection.devices.AddRange(devices);

                dgDevices.Items.Refresh();

                // The path is remembered only after the new devices are in the list, so a file
                // that fails to load does not become the target of Save.
                Settings.Instance.lastFileName = filePath;
            }
            catch
            {
                logData("Ошибка при загрузке настроек!");
            }
            
        }

        /// <summary>
        /// Rebuilds the dashboard from scratch: it clears the panel, then adds one BasicWidget per
        /// parameter that has displayDashboard set, on each connected device. Example: two
        /// connected devices with 3 and 1 such parameters give 4 widgets, and a disconnected device
        /// adds none.
        /// </summary>
        private void showWidgets()
        {
            //Очищаем панель от виджетов
            cleanWidgets();

            //Создаём таб контрол для добавления на вкладку с виджетами
            TabControl deviceTabControl = new TabControl();
            deviceTabControl.Width = 500;
            deviceTabControl.Height = 500;

            //Перебираем все устройства с целью показать виджеты для параметров, которые должны быть отображены и данные с которыйх будут отображены на панели
            foreach (ModBusDevice device in ModBusDevicesCollection.devices)
            {
                //Виджет будет создан только для подключенных устройств
                if (device.isConnected)
                {
                    foreach (ModBusParameter parameter in device.parameters)
                    {
                        if (parameter.displayDashboard)
                        {
                            // Each widget gets the device's own updateInterval, so widgets of
                            // different devices can refresh at different rates.
                            wpnWidgetsPanel.Children.Add(new BasicWidget(device, parameter,device.updateInterval));
                        }
                    }
                    

                }
            }
        }

        private void cleanWidgets()
        {
            wpnWidgetsPanel.Children.Clear();
        }
        /// <summary>
        /// Записывает action-логи в лог
        /// </summary>
        /// <param name="textData">Текст сообщения</param>
        private delegate void TBXTextChanger(String text);
        /// <summary>
        /// Appends one line to the log as a timestamp, an optional device name in bold blue, and
        /// the message in bold. An empty textData writes nothing, so an empty LastError or
        /// LastErrorText adds no line. It can be called from any thread.
        /// </summary>
        private void logData(string textData, string device = "")
        {


            if (textData!="")
            {
                // DateTime.Now.ToString() uses the current culture's date and time format.
                Run r = new Run(DateTime.Now.ToString() + ": ");
                Bold boldmsg = new Bold(new Run(textData));

                    Paragraph messageParagraph = new Paragraph();
                    messageParagraph.Inlines.Add(r);

                    if (device != "")
                    {
                        Bold dev = new Bold(new Run(device + ": "));
                        dev.Foreground = Brushes.Blue;
                        messageParagraph.Inlines.Add(dev);
                    }
                    
                    messageParagraph.Inlines.Add(boldmsg);

                    messageParagraph.LineHeight = 1;
                    messageParagraph.FontSize = 12;
                    
                   
                    // WPF elements belong to the thread that created them. When this runs on
                    // another thread, the paragraph built above is not used, and the whole call is
                    // posted to the log's dispatcher so it is rebuilt there.
                    if (tbxLog.Dispatcher.CheckAccess())
                    {
                        this.tbxLog.Document.Blocks.Add(messageParagraph);
                        this.tbxLog.ScrollToEnd();
                    }
                    else
                    {
                        // BeginInvoke queues the call and returns at once. Lines from background
                        // threads therefore appear later, in the order they were posted.
                        this.tbxLog.Dispatcher.BeginInvoke(new Action(() => logData(textData, device)));
                    }
                    
            }
        }


        #endregion

        /// <summary>
        /// Закрытие программы
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mnuExit_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Событие происходит при изменении статуса подключения устройства
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void deviceConnectionStatusChanged(object sender, EventArgs e)
        {
            
            // Runs for every PropertyChanged of any subscribed device, not only status changes. It
            // ignores the sender and rescans the whole list each time.
            bool flag = false;
            
            for (int i = 0; i < ModBusDevicesCollection.devices.Count; i++)
            {
                if (ModBusDevicesCollection.devices[i].connectionStatus != ModBusDeviceConnectionStatuses.Disconnected)
                {
                    flag = true;
                }
            }

            // Collection counts as running while any device is in a state other than Disconnected,
            // so one device still reconnecting keeps the menu in its stop state.
            this.isDataCollecting = flag;

            // The leading underscore makes the first letter the Alt access key. The header always
            // shows the action the next click will take.
            mnuStartStopCollect.Header = isDataCollecting ? "_Завершить сбор данных" : "_Начать сбор данных";
           

        }


        private void deviceErrorChanged(object sender, EventArgs e)
        {
            // The sender must be a ModBusDevice, since the handler is attached only in the start
            // branch of the toggle. The device name is passed as the blue prefix of the log line.
            logData(((ModBusDevice)sender).LastErrorText, ((ModBusDevice)sender).name);
        }

        private void mnuClearLog_Click(object sender, RoutedEventArgs e)
        {
            // Only Yes clears the log. No and Cancel both keep it.
            MessageBoxResult result=MessageBox.Show("Вы уверены что хотите очистить лог?", "SMLogger", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);

            if (result == MessageBoxResult.Yes)
            {
                tbxLog.Document = new FlowDocument();
            }
        }


        /// <summary>
        /// Пуск сбора данных
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mnuStartStopCollectData_Click(object sender, RoutedEventArgs e)
        {
            

            // Start branch. Each device with at least one parameter is wired up, configured from
            // the two text boxes and connected. Collection counts as started only if at least one
            // device connects.
            if (!isDataCollecting)
            {
                logData("Сбор данных запущен пользователем");
                bool atleastOneConnected=false;
                for (int i = 0; i < ModBusDevicesCollection.devices.Count; i++)
                {
                    
                    // A device with an empty parameter list is skipped entirely. It gets no
                    // handlers and no connect call.
                    if (ModBusDevicesCollection.devices[i].parameters.Count==0)
                    {
                        logData("В устройстве <" + ModBusDevicesCollection.devices[i].name+"> не ни одного параметра! Чтение не возможно!");
                        continue;
                    }

                    // Removing the handler before adding it keeps exactly one subscription per
                    // device, even though start can run many times on the same objects.
                    ModBusDevicesCollection.devices[i].PropertyChanged -= deviceConnectionStatusChanged;
                    ModBusDevicesCollection.devices[i].PropertyChanged += deviceConnectionStatusChanged;

                    ModBusDevicesCollection.devices[i].LastErrorChanged -= deviceErrorChanged;
                    ModBusDevicesCollection.devices[i].LastErrorChanged += deviceErrorChanged;

                    // The input filter only blocks non-digit characters, so a box can still be empty
                    // or too large for an int; then the value kept in the settings is used.
                    ModBusDevicesCollection.devices[i].reconnectInterval = Int32.TryParse(this.tbxReconnectInterval.Text, out int reconnectInterval) ? reconnectInterval : Settings.Instance.reconnectionInterval;
                    // Same fallback as the reconnect interval: an empty or overflowing box uses
                    // Settings.Instance.maxReconnectionTimes.
                    ModBusDevicesCollection.devices[i].maxReadErrors = Int32.TryParse(tbxReconnectFailures.Text, out int maxReadErrors) ? maxReadErrors : Settings.Instance.maxReconnectionTimes;
                    if (ModBusDevicesCollection.devices[i].connect())
                    {
                        atleastOneConnected = true;
                        
                    }
                    else
                    {
                        
                        // A device that fails its first connect is disconnected straight away and
                        // does not count toward atleastOneConnected.
                        ModBusDevicesCollection.devices[i].disconnect(true);
                        logData("Ошибка подключения при первом старте, сбор данных остановлен",ModBusDevicesCollection.devices[i].name);
                    }


                }

                // If every device was skipped or failed, isDataCollecting stays false and the next
                // click tries to start again.
                if (atleastOneConnected)
                {
                    showWidgets();
                    this.isDataCollecting = true;
                }
                else
                {
                    logData("Ни одного подключенного устройства. Обработка прервана!");
                }

                
            }
            else
            {
                logData("Сбор данных остановлен пользователем");

                // Stop branch. Each device is disconnected, then each entry in
                // ModBusDevicesCollection.connections, then stopAllConnections is called. The
                // widget panel is emptied last.
                for (int i = 0; i < ModBusDevicesCollection.devices.Count; i++)
                {
                    ModBusDevicesCollection.devices[i].disconnect(true);
                }

                // The keys are copied to a list first, and this loop indexes the dictionary
                // through that copy.
                List<string> activeDevicesNames = ModBusDevicesCollection.connections.Keys.ToList();
                for (int i = 0; i < ModBusDevicesCollection.connections.Count; i++)
                {
                    ModBusDevicesCollection.connections[activeDevicesNames[i]].Disconnect();
                }
                ModBusDevicesCollection.stopAllConnections();

                // The panel is cleared directly here. The same effect as cleanWidgets, without
                // building new widgets.
                wpnWidgetsPanel.Children.Clear();
                this.isDataCollecting = false;
            }

        }


        /// <summary>
        /// Открывает окно про приложение
        /// </summary>
        private void mnuAbout_Click(object sender, RoutedEventArgs e)
        {
            wndAbout wAbout = new wndAbout();
            wAbout.Show();
        }

        /// <summary>
        /// Добавляет новое устройство в список
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnAddDevice_Click(object sender, RoutedEventArgs e)
        {
            // A running collection is stopped first, so the new device is picked up only at the
            // next start.
            if (isDataCollecting)
            {
                mnuStartStopCollectData_Click(sender, e);
            }
            // The name uses the row count before the add, so with 3 rows the new device's name
            // ends in 3. It is not checked against existing names, so after a deletion it can
            // repeat one.
            ModBusDevicesCollection.devices.Add(new ModBusDevice() { name = "Устройство "+(dgDevices.Items.Count).ToString()});
            dgDevices.Items.Refresh();
        }


        /// <summary>
        /// Очищает список устройств
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCleanDevices_Click(object sender, RoutedEventArgs e)
        {
            
            // Collection is stopped even if the user then answers No to the question below.
            if (isDataCollecting)
            {
                mnuStartStopCollectData_Click(sender, e);
            }

            // With an empty list no question is asked and nothing changes.
            if (ModBusDevicesCollection.devices.Count() > 0)
            {
                MessageBoxResult result=MessageBox.Show("Вы уверены что хотите очистить список устройств?", "Очистка списка устройств", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);
                if (result == MessageBoxResult.Yes)
                {
                    ModBusDevicesCollection.devices.Clear();
                    dgDevices.Items.Refresh();
                }
            }
        }

        /// <summary>
        /// Сдвигает устройство в сторону большего индекса
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnDownDevice_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                dgDevices.CommitEdit();
                // With no row selected SelectedIndex is -1, the indexer throws, and the catch
                // shows the error box.
                ModBusDevice tempDevice = ModBusDevicesCollection.devices[dgDevices.SelectedIndex];
                int newIndex = dgDevices.SelectedIndex + 1;
                // Clamped so the last row stays put. Example: 4 devices with index 3 selected give
                // 4, clamped to 3. Removing and then inserting at 3 leaves it last.
                if (newIndex > ModBusDevicesCollection.devices.Count() - 1)
                {
                    newIndex = ModBusDevicesCollection.devices.Count() - 1;
                }
                // After Remove the list is one shorter, so inserting at the old index plus one
                // moves the item down exactly one place. Example: index 1 of 4 is removed, then
                // inserted at 2.
                ModBusDevicesCollection.devices.Remove(tempDevice);
                ModBusDevicesCollection.devices.Insert(newIndex, tempDevice);

                dgDevices.Items.Refresh();
            }
            catch
            {
                MessageBox.Show("Ошибка при перемещении элемента! Вы перемещаете пустой элемент?", "Ошибка перемещения", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Меняет статус подключения устройства
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnChangeDeviceStatus_Click(object sender, RoutedEventArgs e)
        {
            

            try
            {
                // Acts on one device without the global toggle. It does not attach the window's
                // handlers or copy the interval boxes, which the start branch does.
                ModBusDevice tempDevice = ModBusDevicesCollection.devices[dgDevices.SelectedIndex];
                // Any state other than Disconnected counts as on here, so a device that is still
                // reconnecting gets disconnected.
                if (tempDevice.connectionStatus == ModBusDeviceConnectionStatuses.Disconnected)
                {
                    tempDevice.connect();
                    // The dashboard is rebuilt after each single-device change, so it shows only
                    // the devices that are connected now.
                    showWidgets();
                }
                else
                {
                    tempDevice.disconnect(true);
                    showWidgets();
                }
                dgDevices.Items.Refresh();

            }
            catch
            {
                MessageBox.Show("Произошла ошибка при смене статуса устройства", "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Сдвигает устройство в сторону меньшего индекса
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnUpDevice_Click(object sender, RoutedEventArgs e)
        {
            dgDevices.CommitEdit();
            try
            {
                ModBusDevice tempDevice = ModBusDevicesCollection.devices[dgDevices.SelectedIndex];
                int newIndex = dgDevices.SelectedIndex - 1;
                // Clamped so the first row stays first. Index 0 gives -1, which is clamped to 0.
                if (newIndex < 0)
                {
                    newIndex = 0;
                }
                ModBusDevicesCollection.devices.Remove(tempDevice);
                ModBusDevicesCollection.devices.Insert(newIndex, tempDevice);
                dgDevices.Items.Refresh();
            }
            catch
            {
                MessageBox.Show("Нельзя переместить пустое значение!", "Ошибка перемещения", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void btnDeleteDevice_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // With no current row the cast yields null and reading name throws. The catch then
                // shows the message below.
                MessageBoxResult result = MessageBox.Show("Вы уверены что хотите удалить устройство: "+((ModBusDevice)dgDevices.CurrentItem).name, "Удаление устройства", MessageBoxButton.YesNoCancel, MessageBoxImage.Question);

                if (result == MessageBoxResult.Yes)
                {
                    ModBusDevicesCollection.devices.Remove((ModBusDevice)dgDevices.CurrentItem);
                    dgDevices.Items.Refresh();
                }
            }
            catch
            {
                MessageBox.Show("Вы пытаетесь удалить пустой объект!");
            }
        }

        private void btnParametersList_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (isDataCollecting)
                {
                    mnuStartStopCollectData_Click(sender, e);
                }
                dgDevices.CommitEdit();

                // A null CurrentItem makes tempDevice.parameters throw, and the catch reports an
                // empty device.
                ModBusDevice tempDevice = ((ModBusDevice)dgDevices.CurrentItem);

                DeviceParametersWindow wndDeviceParameters = new DeviceParametersWindow(tempDevice.parameters,tempDevice.name);

                // The device's parameters are replaced only when the dialog returns true. Closing
                // it any other way keeps the old assignment.
                if(wndDeviceParameters.ShowDialog()==true)
                {
                    ((ModBusDevice)dgDevices.CurrentItem).parameters = wndDeviceParameters.parameters;
                }
                
            }
            catch
            {
                MessageBox.Show("Ошибка обработки. Возможно вы пытаетесь добавить параметры в пустое устройство", "Настрока параметров", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            
        }

        private void mnuSaveAs_Click(object sender, RoutedEventArgs e)
        {
            //Фиксируем изменения, если совершалась запись в данный момент
            dgDevices.CommitEdit();

            //Инициализируем диалоговое окно
            SaveFileDialog saveFileDialog = new SaveFileDialog();
            // Only .xml files are offered, and the same filter is used by mnuOpen_Click.
            saveFileDialog.Filter = "XML Files (*.xml)|*.xml";

            //Если файл существует, то должен быть обнулён
            if ((bool)saveFileDialog.ShowDialog())
            {
                // The target is emptied first, and lastFileName is set before writing, so later
                // Save calls go to this path.
                File.WriteAllText(saveFileDialog.FileName, String.Empty);
                Settings.Instance.lastFileName = saveFileDialog.FileName;
                
                XmlSerializer serializer = new XmlSerializer(typeof(List<ModBusDevice>));

                if (saveFileDialog.FileName.Trim() != "")
                {
                    TextWriter writer = new StreamWriter(saveFileDialog.FileName);
                    // The whole shared list is written as one XML List<ModBusDevice>, which is the
                    // shape LoadFileWithSettings reads back.
                    serializer.Serialize(writer, ModBusDevicesCollection.devices);
                    writer.Close();
                }
            }
        }

        private void mnuSave_Click(object sender, RoutedEventArgs e)
        {
            // With no remembered file, Save falls back to Save As, which asks for a path and then
            // remembers it.
            if (Settings.Instance.lastFileName!="")
            {
                dgDevices.CommitEdit();
                File.WriteAllText(Settings.Instance.lastFileName, String.Empty);

                XmlSerializer serializer = new XmlSerializer(typeof(List<ModBusDevice>));
                
                TextWriter writer = new StreamWriter(Settings.Instance.lastFileName);
                serializer.Serialize(writer, ModBusDevicesCollection.devices);
                writer.Close();
            }
            else
            {
                mnuSaveAs_Click(sender, e);
            }
        }

        private void mnuOpen_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                // Collection is stopped before the file dialog opens, even if the user then
                // cancels it.
                if (isDataCollecting)
                {
                    mnuStartStopCollectData_Click(sender, e);
                }


                dgDevices.CommitEdit();

                OpenFileDialog openFileDialog = new OpenFileDialog();
                openFileDialog.FileName = "";
                openFileDialog.Filter = "XML Files (*.xml)|*.xml";

                if ((bool)openFileDialog.ShowDialog())
                {
                    // Load errors are logged inside LoadFileWithSettings. The catch here only sees
                    // errors from stopping, committing or showing the dialog.
                    LoadFileWithSettings(openFileDialog.FileName);
                }
            }
            catch
            {
                MessageBox.Show("Произошла ошибка при открытии файла. Проверьте правильноть выбора и попробуйте снова!", "Ошибка открытия файла", MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// The source is re-read each time the list closes, so the next opening shows whatever
        /// ModBusDevice.activeComPorts holds at that moment.
        /// </summary>
        private void ComPortName_DropDownClosed(object sender, EventArgs e)
        {
            ((ComboBox)sender).ItemsSource = ModBusDevice.activeComPorts;
        }

        


        private void LastOpenFileClean_Click(object sender, RoutedEventArgs e)
        {
            // After this, Save asks for a path and the next startup loads no file, because of the
            // empty-name check in Window_Loaded.
            Classes.Settings.Instance.lastFileName = "";
            
        }

        private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
        {
            // The pattern matches any run of non-digits, and a match marks the input handled so it
            // is dropped. Example: "12" passes, while "1a" and "-" are blocked, so negative
            // numbers cannot be typed.
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
