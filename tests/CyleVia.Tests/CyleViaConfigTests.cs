/*
 * Checks that CyleViaConfig writes its singleton to CyleVia/CyleVia.json under the
 * application-data folder and reads it back, and that a missing or unparsable file gives default
 * settings. xUnit builds a new instance for each test, so each test gets its own temporary folder
 * through XDG_CONFIG_HOME. The constructor sets that variable, and Dispose restores it and deletes
 * the folder.
 */
using System;
using System.IO;
using System.Text.Json;
using CyleVia.WPF;
using Lannedor.FormUtils;
using Xunit;

namespace CyleVia.Tests
{
    // On Linux the application-data folder is $XDG_CONFIG_HOME, given only when that folder exists.
    public class CyleViaConfigTests : IDisposable
    {
        /// <summary>
        /// The folder is new for each test instance, so no CyleVia.json exists when a test starts.
        /// </summary>
        private readonly string appData = Directory.CreateTempSubdirectory("cylevia").FullName;
        /// <summary>
        /// This keeps the earlier value, which may be null, so Dispose can put it back; setting
        /// null removes the variable.
        /// </summary>
        private readonly string oldAppData = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

        public CyleViaConfigTests()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", appData);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", oldAppData);
            Directory.Delete(appData, true);
        }

        [Fact]
        public void SavedSettingsComeBackAtTheNextLoad()
        {
            // Instance is the shared singleton, edited in place here so that SaveConfig writes
            // these values out.
            CyleViaConfig saved = CyleViaConfig.Instance;
            saved.StayOnTop = saved.IgnoreTaskBar = saved.ShowComma = saved.ShowSecond = true;
            saved.ShowTasktrayIcon = false;
            saved.PosType = PositionType.Any;
            saved.Left = 120;
            saved.Top = -30;
            saved.MemUnit = MemUnitType.GByte;
            saved.Weekday = WeekdayType.Kanji;
            saved.Color = ColorType.Theme;
            saved.FontFamily = "Consolas";
            saved.FontStyle = "Italic";
            saved.FontWeight = "Bold";
            saved.FontStretch = "Condensed";
            saved.FontSize = 15.5;
            CyleViaConfig.SaveConfig();

            CyleViaConfig.LoadConfig();

            // LoadConfig replaces Instance with a new object, so comparing the serialized JSON
            // checks every public property at once rather than the reference.
            Assert.NotSame(saved, CyleViaConfig.Instance);
            Assert.Equal(JsonSerializer.Serialize(saved), JsonSerializer.Serialize(CyleViaConfig.Instance));
            Assert.True(File.Exists(Path.Combine(appData, "CyleVia", "CyleVia.json")));
        }

        [Fact]
        public void MissingOrUnreadableFileGivesTheDefaults()
        {
            string folder = Path.Combine(appData, "CyleVia");
            // With null no file is written, so the folder is simply empty; the second string is
            // written as the file and cannot be parsed as JSON.
            string[] contents = { null, "not json {" };
            foreach (string content in contents)
            {
                if (content != null)
                {
                    Directory.CreateDirectory(folder);
                    File.WriteAllText(Path.Combine(folder, "CyleVia.json"), content);
                }
                // Non-default values are set first, so the asserts show that LoadConfig replaced
                // them with defaults rather than leaving them unchanged.
                CyleViaConfig.Instance.MemUnit = MemUnitType.KByte;
                CyleViaConfig.Instance.ShowTasktrayIcon = false;

                CyleViaConfig.LoadConfig();

                CyleViaConfig c = CyleViaConfig.Instance;
                Assert.Equal(PositionType.LeftTop, c.PosType);
                Assert.Equal(MemUnitType.MByte, c.MemUnit);
                Assert.Equal(WeekdayType.None, c.Weekday);
                Assert.Equal(ColorType.Default, c.Color);
                Assert.True(c.ShowTasktrayIcon);
                Assert.False(c.ShowSecond || c.ShowComma || c.StayOnTop || c.IgnoreTaskBar);
                Assert.Equal("メイリオ", c.FontFamily);
                Assert.Equal(12, c.FontSize);
                Assert.Equal("Normal", c.FontWeight);
            }
        }
    }
}
