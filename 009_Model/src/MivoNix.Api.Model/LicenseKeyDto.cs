/*
 * Wraps a single required license key, the same shape as LicenseDto.
 */
using System.ComponentModel.DataAnnotations;

namespace MivoNix.Api.Model;

public class LicenseKeyDto
{
    [Required]
    public string? Key { get; set; }
}
