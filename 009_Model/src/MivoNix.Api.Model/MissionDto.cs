/*
 * A saved mission: its name, optional id, serialized contents as a string, last edit time and a
 * version Guid.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace MivoNix.Api.Model;

public class MissionDto
{
    [Required]
    public string? Name { get; set; }

    public string? Id { get; set; }

    [Required]
    public string? SerializedMission { get; set; }

    [Required]
    public DateTime LastEdit { get; set; }

    public Guid VersionId { get; set; }
}
