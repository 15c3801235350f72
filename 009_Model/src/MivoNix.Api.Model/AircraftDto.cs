/*
 * Carries an aircraft's name, description and serial number, each optionally null.
 */
namespace MivoNix.Api.Model;

public class AircraftDto
{
    public string? Name { get; set; }
    public string? Description { get; set; }
    public string? SerialNumber { get; set; }
}
