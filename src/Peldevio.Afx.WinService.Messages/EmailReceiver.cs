namespace Peldevio.Afx.WinService.Messages
{
	using Lesnikowski.Client;
	using Lesnikowski.Mail;
	using Peldevio.Afx.Services;
	using System;
	using System.Linq;

	/// <summary>
	/// A service to receive email messages using the POP3 protocol.
	/// </summary>
	public abstract class EmailReceiver : Worker, IExecutable
	{
		/// <summary>
		/// Called before the worker starts receiving messages.
		/// </summary>
		protected abstract void OnBeginReceive();

		/// <summary>
		/// Called after the worker finishes receiving messages.
		/// </summary>
		protected abstract void OnEndReceive();

		/// <summary>
		/// Receives a message. If the return value is true, the message is deleted from the POP3 server's inbox.
		/// </summary>
		protected abstract bool OnReceive(Pop3Message message);

		/// <summary>
		/// POP3 message numbers start at 1, and messages marked for deletion keep their numbers
		/// until the session closes, so deleting inside the loop does not shift later messages.
		/// </summary>
		public void Run()
		{
			// Cleared first so that a run which ends without an exception leaves no error from an
			// earlier run.
			TraceInfo = null;
			var pop = new Pop3();

			try
			{
				OnBeginReceive();
				pop.User = Settings["User"];
				pop.Password = Settings["Password"];
				pop.Connect(Settings["Host"]);

				// The server offers APOP only when its greeting carries a timestamp; otherwise a
				// plain USER/PASS login is used.
				if (pop.HasTimeStamp)
				{
					pop.APOPLogin();
				}
				else
				{
					pop.Login();
				}

				pop.GetAccountStat();

				for (int n = 1; n <= pop.MessageCount; n++)
				{
					try
					{
						var email = SimpleMailMessage.Parse(pop.GetMessage(n));
						if (OnReceive(email.ToPop3Message()))
						{
							pop.DeleteMessage(n);
						}
					}
					catch (MailException)
					{
						continue;
					}
				}
			}
			catch (Exception ex)
			{
				TraceInfo = ex.Message;
			}
			finally
			{
				pop.Close(false);
				OnEndReceive();
			}
		}
	}
}
