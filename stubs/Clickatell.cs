// Stand-in for Interop.Clickatell (Clickatell's COM component): only the message status enum that SmsVodazone names,
// valued by Clickatell's message status numbers.
namespace Interop.Clickatell
{
	public enum eSMSMsgStatus
	{
		E_UNKNOWN = 1,
		E_QUEUED = 2,
		E_RECEIVED = 3,
		E_RECEIVED_BY_RECPIENT = 4,
		E_ERROR = 5,
		E_CANCELED_USER_REQ = 6,
		E_UNDELIVERABLE = 7,
		E_BUFFERED = 8,
		E_UNABLE_TO_CONTACT = 9,
		E_EXPIRED = 10,
		E_FUTURE = 11
	}
}
