namespace BRAVEBEX.Definitions.Accounts
{
    /// <summary>Purchase check: no Pro licence can be bought or confirmed in this program, so the user is never Pro.</summary>
    public class ProStatusProvider : IProStatusProvider
    {
        public bool IsProEnabled => false;
    }
}
