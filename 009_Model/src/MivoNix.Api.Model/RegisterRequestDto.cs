/*
 * Sign-up request: email, name, organization, password, country, postal code and industry are
 * required, and with the default [Required] settings an empty or whitespace string fails too.
 */
using System.ComponentModel.DataAnnotations;

namespace MivoNix.Api.Model;

public class RegisterRequestDto
{
    [Required]
    public string? Email { get; set; }
    [Required]
    public string? FirstName { get; set; }
    [Required]
    public string? LastName { get; set; }
    [Required]
    public string? OrganizationName { get; set; }
    [Required]
    public string? Password { get; set; }
    [Required]
    public string? Country { get; set; }
    [Required]
    public string? PostalCode { get; set; }
    [Required]
    public string? Industry { get; set; }
    /// <summary>
    /// These last three fields are optional and may be left null.
    /// </summary>
    public string? FieldOfApplication { get; set; }
    public string? LicenseKey { get; set; }
    public string? UAVSerialNumber { get; set; }
}
