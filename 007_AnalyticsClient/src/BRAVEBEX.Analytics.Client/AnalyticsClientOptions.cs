namespace BRAVEBEX.Analytics.Client;

/// <summary>
/// BaseUrl and AuthCode start null; only Timeout has a default, five minutes.
/// </summary>
public class AnalyticsClientOptions
{
	/// <summary>
	/// Azure function base URL.
	/// </summary>
	public string BaseUrl { get; set; }

	/// <summary>
	/// Azure function auth code
	/// </summary>
	public string AuthCode { get; set; }

	/// <summary>
	/// Default timeout for <see cref="HttpClient"/>
	/// </summary>
	public TimeSpan Timeout = TimeSpan.FromMinutes(5);
}
