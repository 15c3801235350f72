/*
 * Identifies a mission version by its id and version Guid only.
 */
using System;

namespace MivoNix.Api.Model;

public class MissionMetaData
{
    public string? Id { get; set; }

    public Guid VersionId { get; set; }
}
