using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.Win32;
using SMLogger.Classes;

namespace SMLogger {
    /// <summary>
    /// Interaction logic for DeviceParametersWindow.xaml
    /// </summary>
    public partial class DeviceParametersWindow : Window {
        /// <summary>
        /// This is the caller's own list instance, so every edit here is visible to the caller
        /// without copying back.
        /// </summary>
        public List<ModBusParameter> parameters;

        /// <summary>
        /// Окно списка параметров устройства. Используется при создании нового устройства или при его редактировании.
        /// </summary>
        /// <param name="parameters">Параметры устройства, список класса ModBusParameter</param>
        /// <param name="deviceName">Наименование устройства для отображения в заголовке окна</param>
        public DeviceParametersWindow(List<ModBusParameter> parameters, string deviceName) {
            InitializeComponent();
            this.parameters = parameters;
            // A plain List raises no change notifications, so each change below is followed by
            // Items.Refresh.
            dgParameters.ItemsSource = this.parameters;
            ParametersWindow.Title = "Изменение параметров устройства: " + deviceName;
        }

        /// <summary>
        /// Удаление параметра из списка
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnDeleteParameter_Click(object sender, RoutedEventArgs e) {
            try {
                // With no current item, or a non-parameter row, the cast or .name throws and the
                // catch shows the "empty object" message.
                if (MessageBox.Show("Вы уверены что хотите удалить элемент с именем: " + ((ModBusParameter)dgParameters.CurrentItem).name,
                            "Удаление параметра",
                            MessageBoxButton.YesNoCancel, MessageBoxImage.Question) == MessageBoxResult.Yes) {
                    // Remove deletes the first element equal to the current item.
                    parameters.Remove((ModBusParameter)dgParameters.CurrentItem);
                    dgParameters.Items.Refresh();
                }

            } catch {
                MessageBox.Show("Вы пытаетесь удалить пустой объект!");
            }
        }

        /// <summary>
        /// Добавляет в список пустой параметр. Заполнение параметра происходит пользователем в ручную в текущем окне.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnAddParameter_Click(object sender, RoutedEventArgs e) {
            parameters.Add(new ModBusParameter() {
                name = "Элемент " + dgParameters.Items.Count.ToString()
            });
            dgParameters.Items.Refresh();
        }

        /// <summary>
        /// Сохранение списка. Выходной объект - XML файл в формате UTF8.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSaveParameters_Click(object sender, RoutedEventArgs e) {
            SaveFileDialog dlg = new SaveFileDialog();
            dlg.FileName = "parameters.xml";
            dlg.Filter = "XML Files (*.xml)|*.xml";

            // Show save file dialog box
            var result = dlg.ShowDialog();

            // Process save file dialog box results
            if (result == true) {
                // Empties the file before the serializer writes to it.
                File.WriteAllText(dlg.FileName, "");
                XmlSerializer serializer = new XmlSerializer(typeof(List<ModBusParameter>));

                if (dlg.FileName.Trim() != "") {
                    TextWriter TXtWriter = new StreamWriter(dlg.FileName);
                    serializer.Serialize(TXtWriter, parameters);
                    TXtWriter.Close();
                }


            }
        }

        /// <summary>
        /// Открывает и загружает список параметров. Входной объект - XML файл в формате UTF8
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnOpenParameters_Click(object sender, RoutedEventArgs e) {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.FileName = "parameters.xml";
            dlg.Filter = "XML Files (*.xml)|*.xml";

            // Show open file dialog box
            var result = dlg.ShowDialog();

            // Process open file dialog box results
            if (result == true) {
                try {
                    XmlSerializer serializer = new XmlSerializer(typeof(List<ModBusParameter>));
                    using (FileStream filestream = new FileStream(dlg.FileName, FileMode.Open))
                    using (XmlReader reader = XmlReader.Create(filestream, new XmlReaderSettings() { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null })) {
                        // The file is read in full before the list is cleared, so a file that fails
                        // to parse leaves the list as it was, and the catch says so.
                        List<ModBusParameter> opened = (List<ModBusParameter>)serializer.Deserialize(reader);
                        parameters.Clear();
                        parameters.AddRange(opened);
                    }
                    dgParameters.Items.Refresh();

                } catch {
                    dgParameters.Items.Refresh();
                    MessageBox.Show("Ошибка при открытии списка параметров. Проверьте правильность выбора файла и попробуйте снова",
                        "Ошибка открытия файла",
                        MessageBoxButton.OK,
                        MessageBoxImage.Hand);
                }
            }
        }

        /// <summary>
        /// Копирует выделенный параметр. В списке UI создается такой же, но со смещением адреса +2.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCopyParameter_Click(object sender, RoutedEventArgs e) {
            ModBusParameter newParameter;

            try {
                // Commits any pending cell edit so the clone includes the values being typed.
                dgParameters.CommitEdit();

                newParameter = new ModBusParameter();
                newParameter = (ModBusParameter)((ModBusParameter)dgParameters.CurrentItem).Clone();
                // The copy is placed two addresses further on; for example, 100 becomes 102.
                newParameter.startAddress = newParameter.startAddress + 2;

                // Inserts the copy directly below the selected row.
                parameters.Insert(dgParameters.SelectedIndex + 1, newParameter);
            } catch {
                MessageBox.Show("Ошибка при копировании. Возможно вы пытаетесь копировать не сохраненный параметр. Выйдите из режима редактирования и попробуйте снова",
                    "Ошибка копирования",
                    MessageBoxButton.OK,
                    MessageBoxImage.Hand);
            }

            dgParameters.Items.Refresh();

        }

        /// <summary>
        /// Осуществляет перемещение выделенного параметра вверх по списку.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnUpParameter_Click(object sender, RoutedEventArgs e) {

            dgParameters.CommitEdit();

            try {

                // With no selection SelectedIndex is -1, so the indexer throws and the catch shows
                // the message.
                ModBusParameter tempObj = parameters[dgParameters.SelectedIndex];
                int newIndex = dgParameters.SelectedIndex - 1;

                // The first row stays in place instead of going to index -1.
                if (newIndex < 0) {
                    newIndex = 0;
                }

                // Removing first and then inserting keeps the list length unchanged during the
                // move.
                parameters.Remove(tempObj);
                parameters.Insert(newIndex, tempObj);
                dgParameters.Items.Refresh();
            } catch {
                MessageBox.Show("Нельзя переместить пустое значение!",
                    "Ошибка перемещения",
                    MessageBoxButton.OK,
                    MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Перемещает выделенный параметр вниз по списку
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnDownParameter_Click(object sender, RoutedEventArgs e) {
            try {
                dgParameters.CommitEdit();
                ModBusParameter tempObj = parameters[dgParameters.SelectedIndex];
                int newIndex = dgParameters.SelectedIndex + 1;

                // The last row stays last because the target index is capped at Count - 1.
                if (newIndex > (parameters.Count() - 1)) {
                    newIndex = parameters.Count() - 1;
                }

                parameters.Remove(tempObj);
                parameters.Insert(newIndex, tempObj);
                dgParameters.Items.Refresh();
            } catch {
                MessageBox.Show("Ошибка при перемещении элемента! Вы перемещаете пустой элемент?",
                    "Ошибка перемещения",
                    MessageBoxButton.OK,
                    MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Очищает весь список .
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCleanParameters_Click(object sender, RoutedEventArgs e) {
            // An empty list is left alone without asking for confirmation.
            if (parameters.Count() > 0) {
                if (MessageBox.Show("Вы уверены что хотите очистить список?",
                            "Очистка списка",
                            MessageBoxButton.YesNoCancel, MessageBoxImage.Question) == MessageBoxResult.Yes) {
                    parameters.Clear();
                    dgParameters.Items.Refresh();
                }

            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e) {
            this.Close();
        }
    }
}
