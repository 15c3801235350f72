using System.Net.NetworkInformation;

namespace BRAVEBEX.Definitions.Infrastructure
{
    /// <summary>Internet counts as available while a network connection is up.</summary>
    public class InternetAvailabilityService : IInternetAvailabilityService
    {
        public bool IsAvailable => NetworkInterface.GetIsNetworkAvailable();
    }
}
