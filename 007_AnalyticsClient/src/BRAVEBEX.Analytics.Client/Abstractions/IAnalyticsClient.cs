/*
 * Declares an async client for analytics launch and landing events: each post returns an ApiResult
 * around the event, each get returns a plain collection of events, and every call takes an
 * optional cancellation token.
 */
using BRAVEBEX.Analytics.Model;
using MivoNix.Api.Model.Common;

namespace BRAVEBEX.Analytics.Client.Abstractions;

public interface IAnalyticsClient
{
	Task<ApiResult<AnalyticsEventDto>> PostLaunchEvent(AnalyticsEventDto launchEvent, CancellationToken cancellationToken = default);
	Task<ApiResult<AnalyticsEventDto>> PostLandingEvent(AnalyticsEventDto landingEvent, CancellationToken cancellationToken = default);
	Task<ICollection<AnalyticsEventDto>> GetLandingEvents(CancellationToken cancellationToken = default);
	Task<ICollection<AnalyticsEventDto>> GetLaunchEvents(CancellationToken cancellationToken = default);
}
