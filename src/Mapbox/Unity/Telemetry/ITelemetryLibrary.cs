/*
 * Telemetry backend that is initialized with an access token, sends turnstile events and toggles
 * location collection.
 */
namespace Mapbox.Unity.Telemetry
{
	public interface ITelemetryLibrary
	{
		void Initialize(string accessToken);

		void SendTurnstile();

		void SetLocationCollectionState(bool enable);
	}
}
