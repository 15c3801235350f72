/*
 * A user's profile details, from name and job to location, industry and avatar; every field is an
 * optional string, so a partial profile is valid.
 */
namespace MivoNix.Api.Model;

public class ProfileDto
{
    public string? FirstName { get; set; }
    public string? LastName { get; set; }
    public string? JobTitle { get; set; }
    public string? CompanyName { get; set; }
    public string? Country { get; set; }
    public string? StateOrProvince { get; set; }
    public string? PostalCode { get; set; }
    public string? Industry { get; set; }
    public string? FieldOfApplication { get; set; }
    public string? Avatar { get; set; }
}
