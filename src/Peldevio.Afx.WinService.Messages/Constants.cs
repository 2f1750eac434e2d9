/*
 * Enums naming message channels, send outcomes and SMS providers; Email starts at 1, so Sms is 2.
 */
namespace Peldevio.Afx.WinService.Messages
{
	public enum MessageTypeEnum
	{
		Email = 1,

		Sms
	}

	public enum MessageSendState
	{
		Ok,

		UnknownFormatError,

		InvalidCredentialsError,

		InvalidSchemaError,

		UnspecifiedError
	}

	public enum SmsDeliveryMethodEnum : short
	{
		Vodazone = 1,

		Swift = 2
	}
}
