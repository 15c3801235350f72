/*
 * Service contracts for checking network availability and sending a file to the recycle bin.
 */
namespace BRAVEBEX.Definitions.Infrastructure
{
    public interface IInternetAvailabilityService
    {
        bool IsAvailable { get; }
    }

    public interface IOperatingSystemAccessService
    {
        void MoveToRecycleBin(string filePath);
    }
}
