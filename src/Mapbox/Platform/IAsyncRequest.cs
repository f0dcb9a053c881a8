/*
 * Handle for a pending request: poll IsCompleted, or call Cancel to stop it.
 */
namespace Mapbox.Platform
{
	using Mapbox.Map;

	public interface IAsyncRequest
	{
		bool IsCompleted { get; }

		void Cancel();
	}
}
