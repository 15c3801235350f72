namespace BRAVEBEX.Definitions.Accounts
{
    public interface IProStatusProvider
    {
        /// <summary>Whether the user's licence includes the Pro features.</summary>
        bool IsProEnabled { get; }
    }
}
