using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using SMLogger.Classes;
using static SMLogger.Classes.ModBusParameter;

namespace SMLogger {
    /// <summary>
    /// Основной виджет для отображения параметров устройств в списке
    /// </summary>
    public partial class BasicWidget : UserControl {
        ModBusDevice modBusDevice;
        DateTime lastUpdateDateTime;
        DispatcherTimer dispatcherTimer = new DispatcherTimer();
        Int32 updateInterval = 1000;

        /// <summary>
        /// Shows one parameter of one device and follows its value changes and the device's
        /// connection state.
        /// </summary>
        public BasicWidget(ModBusDevice modBusDevice, ModBusParameter modBusParameter, Int32 updateInterval = 1000) {
            InitializeComponent();
            this.modBusDevice = modBusDevice;
            this.updateInterval = updateInterval;
            lblDeviceName.Content = modBusDevice.name;
            lblParameterName.Content = modBusParameter.name;

            lastUpdateDateTime = DateTime.Now;
            
            if (modBusParameter.description != "") {
                this.dpComponent.ToolTip = modBusParameter.description;
            }

            showContent(modBusParameter);

            // Removing the handler before adding it keeps this widget subscribed at most once to
            // the parameter.
            modBusParameter.PropertyChanged -= onValueChanged;
            modBusParameter.PropertyChanged += onValueChanged;

            // Same rule for the device event: at most one subscription per widget.
            modBusDevice.ConnectionStatusChanged -= onDeviceConnectionStatusChanged;
            modBusDevice.ConnectionStatusChanged += onDeviceConnectionStatusChanged;
        }

        /// <summary>
        /// Orange marks a disconnected device, white a connected one. The comparison skips
        /// reassigning a brush that is already set.
        /// </summary>
        private void onDeviceConnectionStatusChanged(object sender, EventArgs e) {
            if (!modBusDevice.isConnected) {
                if (this.dpComponent.Background != Brushes.Orange) {
                    this.dpComponent.Background = Brushes.Orange;
                }
            } else {
                if (this.dpComponent.Background != Brushes.White) {
                    this.dpComponent.Background = Brushes.White;
                }
            }
        }

        /// <summary>
        /// Обработчик события изменения значения параметра.
        /// Вызывает метод обновления UI
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void onValueChanged(object sender, EventArgs e) {
            // The sender must be a ModBusParameter, or the cast throws.
            ModBusParameter parameter = (ModBusParameter)sender;
            lastUpdateDateTime = parameter.valueDateTime;
            showContent(parameter);
        }

        /// <summary>
        /// Обновление UI компонента
        /// </summary>
        /// <param name="parameter">Класс параметра MODBUS</param>
        private void showContent(ModBusParameter parameter) {
            // The parameter rounds its own value: an empty one shows 0, and one that is no number,
            // such as a date, shows as it is. For example, "3.14159" with round 2 and unit "bar"
            // shows "3.14 bar".
            lblParameterValue.Content = parameter.stringValueRounded + " " + parameter.unit;
            lblParameterDate.Content = lastUpdateDateTime.ToString("MM.dd.yyyy HH:mm:ss.fff");
            // Any new value restores the white background, even if the device was marked
            // disconnected.
            if (this.dpComponent.Background != Brushes.White) {
                this.dpComponent.Background = Brushes.White;
            }
        }
    }
}
