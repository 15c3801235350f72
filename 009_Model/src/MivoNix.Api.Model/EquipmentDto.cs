/*
 * Groups lists of aircraft and software; either list may be null.
 */
using System.Collections.Generic;

namespace MivoNix.Api.Model;

public class EquipmentDto
{
    public List<AircraftDto>? Aircrafts { get; set; }
    public List<SoftwareDto>? Software { get; set; }
}
