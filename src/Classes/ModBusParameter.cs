/*
 * Describes one logged value: its start register, how many registers its type takes, a scale
 * factor, rounding, and whether it is shown and logged. setValue turns the raw registers supplied
 * by the device into stringValue through ValuesConverter, scaling numeric types by koeff. It then
 * raises PropertyChanged for all properties so that bound views refresh. stringValueRounded
 * derives display text from stringValue.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Security.Policy;
using System.Xml.Serialization;
using static System.Net.Mime.MediaTypeNames;

namespace SMLogger.Classes
{
    [Serializable]
    public class ModBusParameter : INotifyPropertyChanged
    {     
        //Имя параметра
        public string name { get; set; }
        //Единица измерения
        public string unit { get; set; }        
        /// <summary>
        /// Multiplies Float, Int and Long readings; DateTime values are not scaled. A register of
        /// 1234 with koeff 0.1 gives 123.4, formatted in the current culture.
        /// </summary>
        public float koeff { set; get; } = 1;
        //округлять до
        public int round { set; get; } = 2;
        //Известные ключевые значения, которое нарисовано, например, на модуле в силу обстоятельств. Например, более ранные прошивки
        public string description { set; get; } = "";
        //Тип значения внедрения (int, float, etc)
        public int readQuantity = 2;
        /// <summary>
        /// readQuantity follows the type: it is computed once the new type is stored.
        /// </summary>
        public ModBusParameterValueType valueType {
            set
            {
                _valueType = value;
                readQuantity = getReadQuantity();
            }
            get
            {
                return _valueType;
            }
        }
        
        //Стартовый регистр параметра
        public int startAddress { get; set; }

        //Выводить ли на главный экран
        public bool displayDashboard { get; set; } = true;
        //Записывать ли в файл
        public bool writeToFile { get; set; } = true;


        [XmlIgnore]
        private string _stringValue = "";


        [XmlIgnore]
        public string stringValue
        {
            get 
            {
                return _stringValue;
            }
            set 
            {
                _stringValue = value;
                // An empty name notifies every property, so stringValueRounded refreshes with the
                // raw value.
                NotifyPropertyChanged("");
            }
        }

        [XmlIgnore]
        public string stringValueRounded
        {
            get
            {
                // Examples: "" is treated as 0; "2,5" with round 0 gives 3 under AwayFromZero.
                // Text that does not parse, such as a DateTime string, is returned as it is.
                try
                {
                    string sV = stringValue;
                    if (sV == "")
                        sV = "0";
                    // Commas are replaced by dots and parsed with the invariant culture; the
                    // rounded value is written in the current one.
                    double val = Math.Round(double.Parse((sV).Replace(",", "."), CultureInfo.InvariantCulture), round, MidpointRounding.AwayFromZero);
                    return val.ToString();
                }
                catch
                {
                    return _stringValue;
                }

            }
        }

        private ModBusParameterValueType _valueType;
        public event PropertyChangedEventHandler PropertyChanged;
        void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        //Используется для хранения истории значений параметра
        public DateTime valueDateTime;
        public string[] valuesHistory;
        

        //Установка значения параметра
        public bool setValue(int[] intValue, int startReadFrom = 0)
        {
            try {
                // Int takes one register as it is, Float and Long take two with the high word
                // first, and DateTime needs exactly three. A type not listed leaves stringValue
                // unchanged but still stamps the time.
                switch (valueType)
                {
                    case ModBusParameterValueType.Float:
                        stringValue = (ValuesConverter.fromIntArrayToFloat(intValue, startReadFrom) * koeff).ToString();
                        break;
                    case ModBusParameterValueType.Int:
                        stringValue = (ValuesConverter.fromIntArrayToInt(intValue, startReadFrom) * koeff).ToString();
                        break;
                    case ModBusParameterValueType.Long:
                        stringValue = (ValuesConverter.fromIntArrayToLong(intValue, startReadFrom) * koeff).ToString();
                        break;
                    case ModBusParameterValueType.DateTime:
                        stringValue = (ValuesConverter.fromIntArrayToDateTime(intValue, startReadFrom)).ToString();
                        break;
                }
                valueDateTime = DateTime.Now;
            }
            catch
            {
                // On a conversion exception, both the old value and the old time are kept.
                return false;
            }
        
            return true;
        }

        /// <summary>
        /// Int takes 1 register, DateTime takes 3, and every other type takes 2. PrepareReadSeq and
        /// readAllParameters size their reads from this.
        /// </summary>
        public int getReadQuantity()
        {
            switch(valueType)
            {
                case ModBusParameterValueType.Int:
                    return 1;
                case ModBusParameterValueType.DateTime:
                    return 3;
                default:
                    return 2;
            }
        }

        /// <summary>
        /// Memberwise copy: the clone shares the valuesHistory array and also carries the current
        /// PropertyChanged subscribers.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }
}
