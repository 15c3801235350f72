/*
 * Declares one source of new entity identifiers, returned as strings.
 */
namespace MivoNix.Api.Client.Abstractions
{
    public interface IEntityIdProvider
    {
        string GenerateNewId();
    }
}
