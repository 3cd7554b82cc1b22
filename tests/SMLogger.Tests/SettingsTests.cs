/*
 * Checks that setting a property on `Settings.Instance` saves `Settings.xml` in the working folder
 * at once. It also checks that a failed save raises `LastErrorChanged` a single time, and that a
 * file which cannot be loaded gives the defaults and can still be overwritten.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using SMLogger.Classes;
using Xunit;

namespace SMLogger.Tests
{
    public class SettingsTests : DeviceTest
    {
        [Fact]
        public void AChangedSettingIsSavedInTheWorkingFolderAndReadBack()
        {
            // No save call follows, so the setter alone must have written the file that is read
            // next.
            Settings.Instance.startDataCollectingOnStart = true;
            try
            {
                Assert.Contains("<startDataCollectingOnStart>true</startDataCollectingOnStart>", File.ReadAllText(Path.Combine(folder, "Settings.xml")));
                // A new `Settings` object reads the file again instead of relying on the shared
                // instance.
                Assert.True(new Settings().LoadSettings().startDataCollectingOnStart);
            }
            finally
            {
                Settings.Instance.startDataCollectingOnStart = false;
            }
        }

        [Fact]
        public void ASettingThatCannotBeSavedIsReportedOnce()
        {
            // A directory named `Settings.xml` makes writing the file fail.
            Directory.CreateDirectory(Path.Combine(folder, "Settings.xml"));
            List<string> errors = new List<string>();
            // The handler is removed before the reset in `finally`, so only reports from the
            // change under test are collected.
            PropertyChangedEventHandler onError = (sender, e) => errors.Add(Settings.Instance.LastError);
            Settings.Instance.LastErrorChanged += onError;
            try
            {
                Settings.Instance.startDataCollectingOnStart = true;
            }
            finally
            {
                Settings.Instance.LastErrorChanged -= onError;
                Settings.Instance.startDataCollectingOnStart = false;
            }

            Assert.Equal(new[] { "Ошибка записи файла настроек. Проверьте наличие прав доступа!" }, errors);
        }

        [Fact]
        public void ASettingsFileThatIsNoSettingsIsLeftFreeToBeSavedOver()
        {
            // An unclosed element is not a valid `Settings` document.
            File.WriteAllText(Path.Combine(folder, "Settings.xml"), "<Settings>");
            // Loading falls back to defaults and does not throw.
            Assert.False(new Settings().LoadSettings().startDataCollectingOnStart);
            try
            {
                // The save after the failed load must still succeed and replace the broken file.
                Settings.Instance.startDataCollectingOnStart = true;
                Assert.Contains("<startDataCollectingOnStart>true</startDataCollectingOnStart>", File.ReadAllText(Path.Combine(folder, "Settings.xml")));
            }
            finally
            {
                Settings.Instance.startDataCollectingOnStart = false;
            }
        }
    }
}
