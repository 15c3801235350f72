using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace BRAVEBEX.Definitions.UserSettings
{
    /// <summary>
    /// User settings kept in a JSON file in the user's application data
    /// (%APPDATA%\BRAVEBEX\&lt;settings class&gt;.json); values missing there keep the settings' defaults.
    /// </summary>
    public abstract class UserSettingsBase<TSettings> where TSettings : ApplicationSettingsBase
    {
        protected UserSettingsBase(TSettings settings, string? filePath = null)
        {
            Settings = settings;
            FilePath = filePath ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "BRAVEBEX", typeof(TSettings).Name + ".json");
            Load();
        }

        protected TSettings Settings { get; }

        public string FilePath { get; }

        public void Save()
        {
            var values = new SortedDictionary<string, string?>();
            foreach (SettingsProperty property in Settings.Properties)
            {
                object? value = Settings[property.Name];
                values[property.Name] = value is null ? null
                    : TypeDescriptor.GetConverter(property.PropertyType).ConvertToInvariantString(value);
            }
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(values, new JsonSerializerOptions { WriteIndented = true }));
        }

        void Load()
        {
            if (!File.Exists(FilePath))
            {
                return;
            }
            var values = JsonSerializer.Deserialize<Dictionary<string, string?>>(File.ReadAllText(FilePath)) ?? new();
            foreach (SettingsProperty property in Settings.Properties.Cast<SettingsProperty>())
            {
                if (values.TryGetValue(property.Name, out string? text) && text is not null)
                {
                    Settings[property.Name] = TypeDescriptor.GetConverter(property.PropertyType).ConvertFromInvariantString(text);
                }
            }
        }
    }
}
