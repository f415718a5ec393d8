using System.Net;
using AngleSharp.Html.Dom;
using AngleSharp.Html.Parser;
using Microsoft.Extensions.Logging;
using ALDENO.Configuration;
using ALDENO.ExternalRatings.Abstractions;

namespace ALDENO.ExternalRatings;

/// <summary>
/// Fetches RTTF pages through the "RTTF" client, or "RTTF_Proxy" while the proxy is on, keeping the
/// session cookie of the bot's account across requests.
/// </summary>
public class RttfProvider(IHttpClientFactory httpClientFactory, IHtmlParser htmlParser, RttfConfiguration configuration, ILogger<RttfProvider> logger)
	: AbstractRttfProvider
{
	private readonly CookieContainer _cookies = new();
	private readonly SemaphoreSlim _loginLock = new(1, 1);

	public override async Task<IHtmlDocument> GetAuthenticatedPageAsync(Uri uri, CancellationToken cancellationToken)
	{
		var response = await GetAsync(uri, cancellationToken);
		// The site sends a visitor without a session to its login form; the page is asked for again
		// once logged in.
		if (response.RequestMessage?.RequestUri == LoginUri)
		{
			response.Dispose();
			await LogInAsync(cancellationToken);
			response = await GetAsync(uri, cancellationToken);
		}

		using var _ = response;
		// A missing page surfaces as HttpRequestException with StatusCode 404.
		response.EnsureSuccessStatusCode();
		var html = await response.Content.ReadAsStringAsync(cancellationToken);
		return await htmlParser.ParseDocumentAsync(html, cancellationToken);
	}

	private static Uri LoginUri => new(BaseUri, "login");

	private HttpClient CreateClient()
	{
		var httpClient = httpClientFactory.CreateClient(RttfConfiguration.UseProxy ? "RTTF_Proxy" : "RTTF");
		httpClient.Timeout = configuration.Timeout;
		return httpClient;
	}

	private async Task<HttpResponseMessage> GetAsync(Uri uri, CancellationToken cancellationToken)
	{
		using var request = new HttpRequestMessage(HttpMethod.Get, uri);
		var cookies = _cookies.GetCookieHeader(uri);
		if (cookies.Length > 0)
		{
			request.Headers.Add("Cookie", cookies);
		}

		return await CreateClient().SendAsync(request, cancellationToken);
	}

	private async Task LogInAsync(CancellationToken cancellationToken)
	{
		await _loginLock.WaitAsync(cancellationToken);
		try
		{
			using var response = await CreateClient().PostAsync(LoginUri, new FormUrlEncodedContent(new Dictionary<string, string>
			{
				["login"] = configuration.Login,
				["password"] = configuration.Password
			}), cancellationToken);
			response.EnsureSuccessStatusCode();
			if (response.Headers.TryGetValues("Set-Cookie", out var setCookies))
			{
				foreach (var setCookie in setCookies)
				{
					_cookies.SetCookies(BaseUri, setCookie);
				}
			}

			logger.LogInformation("Logged in to RTTF as {login}.", configuration.Login);
		}
		finally
		{
			_loginLock.Release();
		}
	}
}
