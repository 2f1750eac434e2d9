/*
 * ISmsSender over a COM SMS component; after each call, the result is read from the component's
 * strError text.
 */
namespace Peldevio.Afx.WinService.Messages
{
	using Interop.SwiftUniversal;
	using System;

	/// <summary>
	/// An interface to send SMS messages using Swift's API
	/// </summary>
	public class SmsSwift : ISmsSender
	{
		private readonly SwiftSMSSend _sender;

		public SmsSwift(string userID, string userRef)
		{
			_sender = new SwiftSMSSendClass
			{
				UserID = userID,
				UserRef = userRef,
				Flashing = false
			};
		}

		public int Credits
		{
			get
			{
				_sender.Credits();

				// Strips the fixed wording, so "You have 25 SMS left to send" yields 25; text that
				// does not parse yields 0.
				var s = _sender.strError.ToLower().Replace("you have ", "").Replace(" sms left to send", "");

				int i;
				int.TryParse(s, out i);

				return i;
			}
		}

		public bool Send(string message, string cellNumber, out string error)
		{
			bool ok;
			try
			{
				_sender.CellNum = cellNumber;
				_sender.SMSMsg = message;
				_sender.Send();

				error = _sender.strError.ToLower();

				// Success means a non-empty reply that does not contain "err"; the reply text is
				// returned in error either way.
				ok = (!string.IsNullOrEmpty(error) && error.IndexOf("err") == -1);
			}
			catch (Exception ex)
			{
				error = ex.Message;
				ok = false;
			}

			return ok;
		}
	}
}
