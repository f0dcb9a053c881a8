/*
 * Protocol stages numbered from one; later members take 2, 3 and 4 implicitly.
 */
namespace Pomelo.DotNetClient
{
	public enum ProtocolState : int
	{
		start = 1,
		handshaking,
		working,
		closed
	}
}
