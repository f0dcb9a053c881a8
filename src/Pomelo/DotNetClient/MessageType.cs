/*
 * Numbers the four message kinds of the Pomelo client protocol, from zero.
 */
namespace Pomelo.DotNetClient
{
	public enum MessageType : int
	{
		MSG_REQUEST = 0,
		MSG_NOTIFY = 1,
		MSG_RESPONSE = 2,
		MSG_PUSH = 3
	}
}
