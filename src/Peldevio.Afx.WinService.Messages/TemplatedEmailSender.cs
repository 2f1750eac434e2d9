namespace Peldevio.Afx.WinService.Messages
{
	using Peldevio.Afx.ComponentModel;
	using Peldevio.Afx.Services;

	/// <summary>
	/// A service used to distribute templated emails to all recipients in the 
	/// templated mailing category linked to the template specified in settings
	/// </summary>
	public class TemplatedEmailSender : Worker, IExecutable
	{
		/// <summary>
		/// Only runs the stored procedure; no email is sent here. MessageTemplateID must parse as
		/// an int, or Run throws.
		/// </summary>
		public void Run()
		{
			using (var database = new MessageDatabase(Settings["ConnectionString"]))
			{
				var messageTemplateID = int.Parse(Settings["MessageTemplateID"]);

				database.CreateTemplatedEmails(messageTemplateID);
			}
		}
	}
}
