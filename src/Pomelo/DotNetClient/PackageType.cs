/*
 * Numbers the five package kinds of the Pomelo protocol, starting at one.
 */
namespace Pomelo.DotNetClient
{
	public enum PackageType : int
	{
		PKG_HANDSHAKE = 1,
		PKG_HANDSHAKE_ACK = 2,
		PKG_HEARTBEAT = 3,
		PKG_DATA = 4,
		PKG_KICK = 5
	}
}
