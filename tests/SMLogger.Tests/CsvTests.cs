/*
 * Checks the CSV log that a connected device writes while it polls. The first test checks four
 * things: the file is named from `logFileName` and the day, the header lists only parameters with
 * `writeToFile` set, each row is a millisecond timestamp and the values joined by semicolons, and
 * the text uses the chosen encoding. The second test shows that a `logFileName` holding a full
 * directory path is written to that directory instead of the working folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using SMLogger.Classes;
using Xunit;

namespace SMLogger.Tests
{
    public class CsvTests : DeviceTest
    {
        [Fact]
        public void EachPollAddsARowToTheDaysFileInTheEncodingOfTheSettings()
        {
            // `Settings.Instance` is shared by every test, so the `finally` block puts the
            // encoding back to UTF8 for the tests that follow.
            Settings.Instance.FileEncoding = FileDataEncoding.WIN1251;
            try
            {
                slave.registers[1] = new Dictionary<int, int>() { [0] = 42 };
                // `hidden` is read like any other parameter, but `writeToFile = false` keeps it
                // out of both the header and the rows, so each row holds only the value of
                // register 0.
                ModBusParameter pressure = parameter(ModBusParameterValueType.Int, 0), hidden = parameter(ModBusParameterValueType.Float, 1);
                pressure.name = "Давление";
                hidden.writeToFile = false;
                ModBusDevice device = addDevice(1, pressure, hidden);
                device.logFileName = "boiler";
                // A relative `logFileName` lands in the working folder that `DeviceTest` made
                // current. Its name is the base, an underscore, the date as `yyyyMMdd`, and
                // `.csv`.
                string file = Path.Combine(folder, "boiler_" + DateTime.Now.ToString("yyyyMMdd") + ".csv");

                Assert.True(device.connect());
                // Three lines are one header and at least two polled rows; the wait gives up after
                // 3000 ms.
                pump(3000, () => File.Exists(file) && File.ReadAllLines(file).Length >= 3);
                device.disconnect(true);
                pump(200);

                // The file is read with code page 1251 on purpose. If it were written in UTF8, the
                // Cyrillic header would not match the expected text.
                string[] lines = File.ReadAllLines(file, Encoding.GetEncoding(1251));
                Assert.Equal("date/time;Давление", lines[0]);
                // Every copy of the header line is dropped, so a header written again later is not
                // counted as a row.
                string[] rows = lines.Where(line => line != lines[0]).ToArray();
                Assert.True(rows.Length >= 2);
                Assert.All(rows, row => Assert.Matches(@"^\d\d\.\d\d\.\d{4} \d\d:\d\d:\d\d\.\d{3};42$", row));
            }
            finally
            {
                Settings.Instance.FileEncoding = FileDataEncoding.UTF8;
            }
        }

        [Fact]
        public void ALogFileNameWithAFullPathIsWrittenThere()
        {
            slave.registers[1] = new Dictionary<int, int>() { [0] = 42 };
            ModBusDevice device = addDevice(1, parameter(ModBusParameterValueType.Int, 0));
            // The folder is created first, because `logFileName` is joined to the suffix as it
            // stands and the file goes into this absolute directory.
            device.logFileName = Path.Combine(Directory.CreateDirectory(Path.Combine(folder, "logs")).FullName, "boiler");
            string file = device.logFileName + "_" + DateTime.Now.ToString("yyyyMMdd") + ".csv";

            Assert.True(device.connect());
            pump(2000, () => File.Exists(file));
            device.disconnect(true);

            Assert.True(File.Exists(file));
            // A failed write would show up as a device error, so the check is that no logged error
            // starts with the write-failure text.
            Assert.DoesNotContain(log, line => line.StartsWith("Не удалось записать данные в файл"));
        }
    }
}
