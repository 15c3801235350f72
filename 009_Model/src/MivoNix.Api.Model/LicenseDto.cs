/*
 * Wraps a license key that validation requires to be non-null and non-blank.
 */
using System.ComponentModel.DataAnnotations;

namespace MivoNix.Api.Model;

public class LicenseDto
{
    [Required]
    public string? Key { get; set; }
}
