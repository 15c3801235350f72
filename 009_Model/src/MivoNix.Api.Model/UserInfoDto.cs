/*
 * Basic account info with a pro-user flag; the license key and UAV serial are optional and may be
 * null.
 */
using System.ComponentModel.DataAnnotations;

namespace MivoNix.Api.Model;

public class UserInfoDto
{
    [Required]
    public string? Email { get; set; }

    [Required]
    public string? FirstName { get; set; }

    [Required]
    public string? LastName { get; set; }

    [Required]
    public bool IsProUser { get; set; }

    public string? LicenseKey { get; set; }
    public string? UAVSerial { get; set; }
}
