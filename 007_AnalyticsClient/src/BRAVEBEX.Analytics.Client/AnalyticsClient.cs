using BRAVEBEX.Analytics.Client.Abstractions;
using BRAVEBEX.Analytics.Model;
using MivoNix.Api.Model.Common;
using System.Collections.Specialized;
using System.Net.Http.Json;
using System.Web;

namespace BRAVEBEX.Analytics.Client;

/// <summary>
/// Implementation of <see cref="IAnalyticsClient"/> communicating with analytics web api. 
/// </summary>
public class AnalyticsClient : IAnalyticsClient
{
	/// <summary>
	/// The auth code is sent as the "code" query parameter of every request URL, not as a header.
	/// </summary>
	private string _authCode;
	private readonly Uri _baseAddress;
	public const string AuthCodeQueryParamName = "code";

	/// <summary>
	/// Constructs new instance of <see cref="AnalyticsClient"/>
	/// </summary>
	/// <param name="baseUrl">Azure function base url.</param>
	/// <param name="authCode">Auth code for secured azure function calls.</param>
	/// <param name="httpClient">Custom <see cref="HttpClient"/></param>
	public AnalyticsClient(string baseUrl, string authCode, HttpClient httpClient)
	{
		_authCode = authCode;
		// A relative or malformed base URL throws here, so a bad configuration fails at
		// construction rather than on the first call.
		_baseAddress = new Uri(baseUrl);
		HttpClient = httpClient;
	}

	/// <summary>
	/// <see cref="HttpClient"/> used to perform web api calls.
	/// </summary>
	public HttpClient HttpClient { get; set; }

	/// <summary>
	/// Constructs new instance of <see cref="AnalyticsClient"/>
	/// </summary>
	/// <param name="options"><see cref="AnalyticsClientOptions"/></param>
	public AnalyticsClient(AnalyticsClientOptions options)
		: this(options.BaseUrl, options.AuthCode, new HttpClient()
		{
			Timeout = options.Timeout
		})
	{ }


	#region Http calls

	/// <summary>
	/// Performs POST request to web api.
	/// </summary>
	/// <typeparam name="T">Type of value used in request.</typeparam>
	/// <param name="path">Api path</param>
	/// <param name="value">Object send with request.</param>
	/// <param name="cancellationToken">Cancellation token.</param>
	/// <returns><see cref="ApiResult{T}"/> with server response</returns>
	private async Task<ApiResult<T>> Post<T>(string path, T value, CancellationToken cancellationToken = default)
	{
		// Every failure, including network errors and cancellation, comes back as an error
		// ApiResult and is never thrown. The inner message may be null.
		try
		{
			// The path becomes an absolute URL, so any BaseAddress set on HttpClient is not used.
			path = AddAuthCodeToUrl(path);
			var message = new HttpRequestMessage(HttpMethod.Post, path);
			var body = JsonContent.Create(value);
			// Buffering the JSON lets the request carry a Content-Length instead of a chunked
			// body.
			await body.LoadIntoBufferAsync();
			message.Content = body;
			var res = await HttpClient.SendAsync(message, cancellationToken);
			return await ApiResult<T>.FromHttpResponseAsync(res);
		}
		catch (Exception e)
		{
			return ApiResult<T>.Error([e.Message, e.InnerException?.Message]);
		}
	}

	/// <summary>
	/// Performs GET request to web api.
	/// </summary>
	/// <typeparam name="T">Type parameter of server response.</typeparam>
	/// <param name="path">Api path</param>
	/// <param name="cancellationToken">Cancellation token.</param>
	/// <returns><typeparamref name="T"/> object with response.</returns>
	private async Task<T> Get<T>(string path, CancellationToken cancellationToken = default)
	{
		try
		{
			path = AddAuthCodeToUrl(path);
			var res = await HttpClient.GetAsync(path, cancellationToken);
			// Unlike Post, the ApiResult is cast to T, so callers get no separate success or error
			// status.
			return (T)await ApiResult<T>.FromHttpResponseAsync(res);
		}
		catch (Exception ex)
		{
			return (T)ApiResult<T>.Error([ex.Message, ex.InnerException?.Message]);
		}
	}

	/// <summary>
	/// Adds auth code as query parameter to url.
	/// </summary>
	/// <param name="path"></param>
	/// <returns></returns>
	private string AddAuthCodeToUrl(string path)
	{
		// Each call starts again from the base address, so no path or query from an earlier call
		// carries over. Query parameters already in the base URL are kept, and "code" is added or
		// replaced.
		UriBuilder builder = new(_baseAddress);
		// ToString on this collection URL-encodes the values, so an auth code with reserved
		// characters stays intact.
		NameValueCollection query = HttpUtility.ParseQueryString(builder.Query);
		query[AuthCodeQueryParamName] = _authCode;
		builder.Query = query.ToString();
		builder.Path = path;
		return builder.ToString();
	}
	#endregion

	#region IAnalyticsClient implementation

	/// <inheritdoc/>
	public Task<ApiResult<AnalyticsEventDto>> PostLaunchEvent(AnalyticsEventDto launchEvent, CancellationToken cancellationToken = default)
		=> Post("api/UploadLaunchEvent", launchEvent, cancellationToken);

	/// <inheritdoc/>
	public Task<ApiResult<AnalyticsEventDto>> PostLandingEvent(AnalyticsEventDto landingEvent, CancellationToken cancellationToken = default)
		=> Post("/api/UploadLandingEvent", landingEvent, cancellationToken);

	///<inheritdoc/>
	public Task<ICollection<AnalyticsEventDto>> GetLandingEvents(CancellationToken cancellationToken = default)
		=> Get<ICollection<AnalyticsEventDto>>("/api/GetLandingEvents", cancellationToken);

	///<inheritdoc/>
	public Task<ICollection<AnalyticsEventDto>> GetLaunchEvents(CancellationToken cancellationToken = default)
		=> Get<ICollection<AnalyticsEventDto>>("/api/GetLaunchEvents", cancellationToken);

	#endregion
}
