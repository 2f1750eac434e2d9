namespace Peldevio.Afx.WinService.Messages
{
	/// <summary>
	/// An interface to send SMS messages over the internet.
	/// </summary>
	public interface ISmsSender
	{
		/// <summary>
		/// Gets the number of credits (number of transmitted SMS messages) remaining on the account.
		/// </summary>
		int Credits { get; }

		/// <summary>
		/// Sends an SMS message.
		/// </summary>
		bool Send(string message, string cellNumber, out string error);
	}
}
