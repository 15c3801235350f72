/*
 * Request naming a user by email and a role to grant; the role travels in JSON as its enum name,
 * such as Admin, not its number.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using MivoNix.Api.Model.Common;

namespace MivoNix.Api.Model;

public class AssignRoleRequestDto
{
    [Required]
    public string? Email { get; set; }

    [Required]
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public ApplicationRoles? Role { get; set; }
}
