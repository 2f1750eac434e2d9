/*
 * SMS flavour of MessageSender. It picks a provider client from the stored SMS settings, refuses
 * the batch when credits fall short, and sends each message text to the number in Recipients.
 */
namespace Peldevio.Afx.WinService.Messages
{
	using System.Collections.Generic;

	/// <summary>
	/// A service to send SMS messages using the various providers' APIs.
	/// </summary>
	public class SmsSender : MessageSender
	{
		private ISmsSender _sender;

		public SmsSender() : base(MessageTypeEnum.Sms)
		{
		}

		protected override void InitializeSender(MessageDatabase database)
		{
			var smsSetting = database.GetSmsSetting();

			// The stored method ID selects the provider client, which is created once per batch.
			switch ((SmsDeliveryMethodEnum)smsSetting.SmsDeliveryMethodID)
			{
				case SmsDeliveryMethodEnum.Vodazone:
					_sender = new SmsVodazone(smsSetting.UserRef, smsSetting.UserName, smsSetting.Password);
					break;

				case SmsDeliveryMethodEnum.Swift:
					_sender = new SmsSwift(smsSetting.UserRef, smsSetting.UserName);
					break;
			}
		}

		protected override void FinalizeSender(MessageDatabase database)
		{
			_sender = null;
		}

		protected override bool ShouldRun(int count, out string error)
		{
			var credits = _sender.Credits;
			// Five pending messages with three credits fails the whole batch with "Credits left:
			// 3", and nothing is sent.
			var ok = (count <= credits);
			error = (ok ? null : string.Format("Insufficient credits to send sms's. Credits left: {0}", credits));
			return ok;
		}

		protected override bool SendMessage(Message message, List<DocumentContent> attachments, char recipientSeparator, out string error)
		{
			// Attachments and the separator are ignored; Recipients is passed as a single cell
			// number.
			return _sender.Send(message.MessageText, message.Recipients, out error);
		}
	}
}
