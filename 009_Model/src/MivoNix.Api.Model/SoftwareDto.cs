/*
 * Describes one software release; Date is kept as a string, not parsed.
 */
namespace MivoNix.Api.Model;

public class SoftwareDto
{
    public string? Name { get; set; }
    public string? DetailedName { get; set; }
    public string? Version { get; set; }
    public string? Date { get; set; }
    public string? DownloadLink { get; set; }
}
