/*
 * Saves a list of one device with every field set through `XmlSerializer`, as the main window
 * does, then opens the list again. It checks that each field comes back unchanged.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using SMLogger.Classes;
using Xunit;

namespace SMLogger.Tests
{
    public class DeviceFileTests : DeviceTest
    {
        [Fact]
        public void ASavedDeviceListOpensWithEveryField()
        {
            ModBusDevice device = new ModBusDevice() { name = "Котёл", comPortName = "COM3", boudRate = 19200, slaveId = 7, updateInterval = 2000, reconnectInterval = 3000, logFileName = "boiler" };
            device.parameters.Add(new ModBusParameter() { name = "Дата", unit = "ч", koeff = 0.5f, round = 1, description = "часы", valueType = ModBusParameterValueType.DateTime, startAddress = 22, displayDashboard = false, writeToFile = false });

            // As MainWindow's Save and Open do.
            XmlSerializer serializer = new XmlSerializer(typeof(List<ModBusDevice>));
            // The writer is closed before the file is opened again, so the read sees the whole
            // document.
            using (TextWriter writer = new StreamWriter("devices.xml"))
                serializer.Serialize(writer, new List<ModBusDevice>() { device });
            List<ModBusDevice> opened;
            using (FileStream stream = new FileStream("devices.xml", FileMode.Open))
                opened = (List<ModBusDevice>)serializer.Deserialize(stream);

            // The enum is stored under its name, not its number.
            Assert.Contains("<valueType>DateTime</valueType>", File.ReadAllText("devices.xml"));
            ModBusDevice d = Assert.Single(opened);
            Assert.Equal(("Котёл", "COM3", 19200, (byte)7, 2000, 3000, "boiler"), (d.name, d.comPortName, d.boudRate, d.slaveId, d.updateInterval, d.reconnectInterval, d.logFileName));
            ModBusParameter p = Assert.Single(d.parameters);
            // `readQuantity` was never set here, yet it comes back as 3. It follows from
            // `valueType` being DateTime.
            Assert.Equal(("Дата", "ч", 0.5f, 1, "часы", ModBusParameterValueType.DateTime, 3, 22, false, false), (p.name, p.unit, p.koeff, p.round, p.description, p.valueType, p.readQuantity, p.startAddress, p.displayDashboard, p.writeToFile));
        }
    }
}
