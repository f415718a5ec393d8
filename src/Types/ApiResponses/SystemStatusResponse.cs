namespace ALDENO.Types.ApiResponses;

/// <summary>
/// State of the running bot: environment, version, database and RTTF proxy.
/// </summary>
public class SystemStatusResponse
{
    public string EnvironmentName { get; set; } = string.Empty;
    public string Version { get; set; } = string.Empty;
    public string DatabaseStatus { get; set; } = string.Empty;
    public bool UseRttfProxy { get; set; }
    public DateTime Timestamp { get; set; }
}
