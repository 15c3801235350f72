using System.Configuration;

namespace BRAVEBEX.Definitions.UserSettings
{
    /// <summary>
    /// User settings kept by a settings class (its user-scoped values are stored by its own settings provider).
    /// </summary>
    public abstract class UserSettingsBase<TSettings> where TSettings : ApplicationSettingsBase
    {
        protected UserSettingsBase(TSettings settings)
        {
            Settings = settings;
        }

        protected TSettings Settings { get; }

        public void Save() => Settings.Save();
    }
}
