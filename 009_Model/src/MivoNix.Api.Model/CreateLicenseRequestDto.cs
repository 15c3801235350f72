/*
 * Request to create a license for the named organization, which is required.
 */
using System.ComponentModel.DataAnnotations;

namespace MivoNix.Api.Model;

public class CreateLicenseRequestDto
{
    [Required]
    public string? OrganizationName { get; set; }
}
