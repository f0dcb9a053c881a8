/*
 * Anything that can produce the URL string it is fetched from.
 */
namespace Mapbox.Platform
{
	public interface IResource
	{
		string GetUrl();
	}
}
