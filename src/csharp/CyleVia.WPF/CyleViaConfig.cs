/*
 * Holds the application's settings as one static instance with default values, read from and
 * written to a JSON file in the user's roaming application data folder. LoadConfig replaces
 * Instance with the file's contents, or with a fresh default instance if the file can't be read or
 * parsed, or holds JSON null. SaveConfig creates the folder and then writes Instance back out.
 */
using System;
using System.IO;
using System.Text.Json;
using Lannedor.FormUtils;

namespace CyleVia.WPF
{
    enum MemUnitType
    {
        KByte,
        MByte,
        GByte
    }

    // (int)WeekdayType は MainWindow.WeekdayStrs の行番号
    enum WeekdayType
    {
        None,
        Eng3ch,
        Eng2ch,
        Kanji,
        OsSetting
    }

    enum ColorType
    {
        Default,
        Theme
    }

    /// <summary>
    /// CyleVia の設定 (%APPDATA%\CyleVia\CyleVia.json)
    /// </summary>
    internal class CyleViaConfig
    {
        /// <summary>
        /// Starts with defaults so settings can be read before LoadConfig runs; LoadConfig swaps in
        /// a new object, so references held from earlier keep the old values.
        /// </summary>
        public static CyleViaConfig Instance { get; private set; } = new CyleViaConfig();

        public bool StayOnTop { get; set; } = false;
        public bool IgnoreTaskBar { get; set; } = false;
        public bool ShowComma { get; set; } = false;
        public bool ShowSecond { get; set; } = false;
        public bool ShowTasktrayIcon { get; set; } = true;
        public PositionType PosType { get; set; } = PositionType.LeftTop;
        public int Left { get; set; } = 0;
        public int Top { get; set; } = 0;
        public MemUnitType MemUnit { get; set; } = MemUnitType.MByte;
        public WeekdayType Weekday { get; set; } = WeekdayType.None;
        public ColorType Color { get; set; } = ColorType.Default;
        public string FontFamily { get; set; } = "メイリオ";
        public string FontStyle { get; set; } = "Normal";
        public string FontWeight { get; set; } = "Normal";
        public string FontStretch { get; set; } = "Normal";
        public double FontSize { get; set; } = 12;

        static string ConfigPath => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CyleVia", "CyleVia.json");

        public static void LoadConfig()
        {
            try
            {
                // A file containing JSON null gives null, which ?? turns into defaults; properties
                // absent from the file keep their initializer values.
                Instance = JsonSerializer.Deserialize<CyleViaConfig>(File.ReadAllText(ConfigPath)) ?? new CyleViaConfig();
            }
            catch (Exception)
            {
                // ファイルがない、または読めない場合は既定値
                Instance = new CyleViaConfig();
            }
        }

        public static void SaveConfig()
        {
            // CreateDirectory does nothing if the folder exists, and it must come first because
            // WriteAllText won't create missing folders; failures here are not caught.
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
            File.WriteAllText(ConfigPath, JsonSerializer.Serialize(Instance));
        }
    }
}
