/*
 * Holds the status and messages shared by both result types; only subclasses set them, and each
 * message starts empty.
 */
using System.Collections.Generic;

namespace MivoNix.Api.Model.Common;

public class ApiResultBase
{
    public ApiResultStatus Status { get; protected set; }
    public string SuccessMessage { get; protected set; } = string.Empty;
    public string ConflictMessage { get; protected set; } = string.Empty;
    public IEnumerable<string> Errors { get; protected set; } = new List<string>();
}
