// Plain stand-in for Interop.SwiftUniversal (Swift's COM component and its service, which can't be had here):
// a credit balance that starts from the environment variable SWIFT_SMS_CREDITS; Send prints the SMS.
namespace Interop.SwiftUniversal
{
	using System;

	public class SwiftSMSSend
	{
		private int _credits = int.TryParse(Environment.GetEnvironmentVariable("SWIFT_SMS_CREDITS"), out var n) ? n : 0;

		public string UserID { get; set; }
		public string UserRef { get; set; }
		public bool Flashing { get; set; }
		public string CellNum { get; set; }
		public string SMSMsg { get; set; }
		public string strError { get; private set; }

		public void Credits()
		{
			strError = string.Format("You have {0} SMS left to send", _credits);
		}

		public void Send()
		{
			if (string.IsNullOrEmpty(CellNum) || string.IsNullOrEmpty(SMSMsg) || _credits <= 0)
			{
				strError = "Error: no cell number, text or credit";
				return;
			}

			_credits--;
			Console.WriteLine("Swift SMS to {0}: {1}", CellNum, SMSMsg);
			strError = "SMS sent to " + CellNum;
		}
	}

	public class SwiftSMSSendClass : SwiftSMSSend
	{
	}
}
