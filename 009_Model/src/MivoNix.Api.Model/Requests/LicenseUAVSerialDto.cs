/*
 * Request body carrying one required UAV serial number.
 */
using System.ComponentModel.DataAnnotations;

namespace MivoNix.Api.Model.Requests;

public class LicenseUAVSerialDto
{
    [Required]
    public string? UAVSerial { get; set; }
}
