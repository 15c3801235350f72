/*
 * Request carrying the current password alongside the new one; both are required.
 */
using System.ComponentModel.DataAnnotations;

namespace MivoNix.Api.Model;

public class ChangePasswordRequestDto
{
    [Required]
    public string? NewPassword { get; set; }

    [Required]
    public string? CurrentPassword { get; set; }
}
