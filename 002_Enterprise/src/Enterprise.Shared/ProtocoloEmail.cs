/*
 * Email security protocol, with 0 for undefined and explicit codes for the rest.
 */
namespace Enterprise
{
	public enum ProtocoloEmail
	{
		NaoDefinido = 0,
		SSL = 38082,
		TLS = 38083
	}
}
