/*
 * Transport read stages numbered from one; readBody is 2 and closed 3.
 */
namespace Pomelo.DotNetClient
{
	public enum TransportState : int
	{
		readHead = 1,
		readBody,
		closed
	}
}
