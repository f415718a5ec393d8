namespace ALDENO.Types.ApiResponses;

/// <summary>
/// Body of an API error answer.
/// </summary>
public class ErrorResponse
{
    public ErrorCode ErrorCode { get; set; }
    public string Title { get; set; } = string.Empty;
    public string Detail { get; set; } = string.Empty;
    public int Status { get; set; }
}
