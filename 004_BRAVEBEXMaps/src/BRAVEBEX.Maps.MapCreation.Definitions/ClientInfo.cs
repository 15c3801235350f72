/*
 * Holds a client ID and secret, plus a flag set when both are present.
 */
namespace BRAVEBEX.Maps.MapCreation.Definitions
{	
	public class ClientInfo
	{
		public string ClientID = "";
		public string ClientSecret = "";
		public bool IsSuggest = false;
	}
}
