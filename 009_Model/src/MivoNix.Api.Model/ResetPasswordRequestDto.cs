/*
 * Request to set a new password for the account with this email.
 */
using System.ComponentModel.DataAnnotations;

namespace MivoNix.Api.Model;

public class ResetPasswordRequestDto
{
    [Required]
    public string? Email { get; set; }
    [Required]
    public string? NewPassword { get; set; }
}
