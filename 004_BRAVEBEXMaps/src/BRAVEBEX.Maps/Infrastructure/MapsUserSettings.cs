/*
 * Exposes the custom elevation file path and the encoded last map position as read-write
 * properties, backed by the default MapsSettings instance handed to the base class.
 */
using BRAVEBEX.Definitions.Maps;
using BRAVEBEX.Definitions.UserSettings;
using BRAVEBEX.Maps.Properties;

namespace BRAVEBEX.Maps.Infrastructure
{
	class MapsUserSettings: UserSettingsBase<MapsSettings>, IMapsUserSettings
	{
		public MapsUserSettings(): base(MapsSettings.Default) { }
		public string CustomElevationFile { 
			get => Settings.CustomDEM; 
			set => Settings.CustomDEM = value; 
		}

		public string EncodedLastMapPosition
		{
			get => Settings.LastMapPosition;
			set => Settings.LastMapPosition = value;
		}
	}
}
