/*
 * Keeps application settings in Settings.xml in the working directory, reached through the lazily
 * built Instance. Every new object starts with IsSettingsLoading true, so the setters run during
 * XML deserialization neither raise events nor save. Only the Instance getter clears the flag on
 * the loaded object. After that, each property change raises PropertyChanged, and every change
 * except LastError rewrites the whole file. Save failures are reported through LastError and
 * LastErrorChanged.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Text;
using System.Windows;

namespace SMLogger.Classes
{
    [Serializable]
    public class Settings : INotifyPropertyChanged
    {
        //Singleton
        private static Settings instance = null;
        /// <summary>
        /// True from construction, including for objects built by XmlSerializer; it is cleared only
        /// in the Instance getter.
        /// </summary>
        [XmlIgnore] private bool IsSettingsLoading = true;

        [XmlIgnore]  private string FileName = "Settings.xml";

        //MainWindow
            [XmlIgnore] private string _lastFileName = "";
            public string lastFileName {
                get { return _lastFileName; }
                        set { _lastFileName = value;  NotifyPropertyChanged();}
            }
            [XmlIgnore] private bool _openFileOnStart = true;
            public bool openFileOnStart {
                get { return _openFileOnStart; }
                        set { _openFileOnStart = value; NotifyPropertyChanged(); }
            }

            [XmlIgnore] private bool _startDataCollectingOnStart;
            public bool startDataCollectingOnStart
            {
                get { return _startDataCollectingOnStart; }
                        set { _startDataCollectingOnStart = value; NotifyPropertyChanged(); }
            }

            [XmlIgnore] private FileDataEncoding _FileEncoding;
            public FileDataEncoding FileEncoding
            {
                get { return _FileEncoding; }
                set { _FileEncoding = value; NotifyPropertyChanged(); }
            }
        

        //ModBusDevicesConnection
            [XmlIgnore] private int _maxReconnectionTimes = 100;
            public int maxReconnectionTimes
            {
                get { return _maxReconnectionTimes; }
                        set { _maxReconnectionTimes = value; NotifyPropertyChanged(); }
            }

            [XmlIgnore] private int _reconnectionInterval = 5000;
            public int reconnectionInterval
            {
                get { return _reconnectionInterval; }
                        set { _reconnectionInterval = value; NotifyPropertyChanged(); }
            }

            [XmlIgnore] private string _LastError;
            [XmlIgnore] public string LastError
            {
                get
                {
                    return _LastError;
                }
                set
                {
                    _LastError = value;
                    NotifyPropertyChanged(nameof(LastError));
                }
            }


        //Настройки
        public Settings()
        {

        }
        
        //Singleton implementation
        public static Settings Instance {
            get
            {
                if (instance == null)
                {
                    instance = new Settings();
                    // The first object only exists to call LoadSettings and to give FullFileName a
                    // non-null instance while loading. It is then replaced by the loaded object,
                    // or by new defaults if loading fails.
                    instance = instance.LoadSettings();
                    instance.IsSettingsLoading = false;
                }
                return instance;
            }
        }

        
        /// <summary>
        /// Computed each time it is read, so a change of current directory changes where settings
        /// are read and written.
        /// </summary>
        [XmlIgnore] private string FullFileName { get { return Directory.GetCurrentDirectory() + "\\" + instance.FileName; } }

        public event PropertyChangedEventHandler LastErrorChanged;
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// While loading, nothing is raised and nothing is saved; otherwise every change
        /// notifies, and every change but LastError rewrites the file.
        /// </summary>
        void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (!IsSettingsLoading)
            {
                if (propertyName == nameof(LastError))
                    LastErrorChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
                // LastError is never saved, and saving it after a failed save would fail again.
                if (propertyName != nameof(LastError))
                    SaveSettings();
            }
        }

        public Settings LoadSettings()
        {
            try
            {
                // This flag belongs to the object doing the loading, not to the object that is
                // returned.
                IsSettingsLoading = true;
                XmlSerializer formatter = new XmlSerializer(typeof(Settings));
                // Throws if the file is missing; the catch then returns defaults, so a first run
                // always starts from default values. The file is closed even if it fails to parse.
                Settings instance;
                using (FileStream fs = new FileStream(FullFileName, FileMode.Open))
                    instance = (Settings)formatter.Deserialize(fs);
                IsSettingsLoading = false;
                return instance;
            }
            catch
            {
                // IsSettingsLoading is still true here, so this assignment raises no event.
                LastError = "Ошибка загрузки файла настроек";
                return new Settings();
            }
        }

        /// <summary>
        /// Any unlisted value falls back to UTF-8.
        /// </summary>
        public Encoding getFileEncoding() {
            switch (FileEncoding)
            {
                case (FileDataEncoding.UTF8):
                    return Encoding.UTF8;
                case (FileDataEncoding.ASCII):
                    return Encoding.ASCII;
                case (FileDataEncoding.UNICODE):
                    return Encoding.Unicode;
                case (FileDataEncoding.WIN1251):
                    return Encoding.GetEncoding(1251);
                default:
                    return Encoding.UTF8;
            }
        }

        public bool SaveSettings()
        {
            try
            {
                // While loading, nothing is written and the method returns false.
                if (!IsSettingsLoading)
                {
                    // The file is emptied first, and StreamWriter then writes the new XML from the
                    // start.
                    File.WriteAllText(FullFileName, "");
                    XmlSerializer formatter = new XmlSerializer(typeof(Settings));
                    TextWriter writer = new StreamWriter(FullFileName);
                    formatter.Serialize(writer, this);
                    writer.Close();
                    return true;
                }
                return false;
            }
            catch
            {
                // Setting LastError raises its events but saves nothing.
                LastError = "Ошибка записи файла настроек. Проверьте наличие прав доступа!";
                return false;
            }
        }
    }
}
