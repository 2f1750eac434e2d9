/*
 * Sends pending email messages over SMTP as the email flavour of MessageSender. InitializeSender
 * builds one SmtpClient from the stored mail settings, SendMessage reuses it for each message in
 * the batch, and FinalizeSender disposes it, so SendMessage only works between those two calls.
 * Recipient lists stored with commas or semicolons are rewritten to use the configured separator
 * before MailMessage receives them.
 */
namespace Peldevio.Afx.WinService.Messages
{
	using System;
	using System.Net;
	using System.Net.Mail;
	using System.Text;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;

	/// <summary>
	/// A service to send email messages using the SMTP protocol.
	/// </summary>
	public class EmailSender : MessageSender
	{
		private SmtpClient _sender;

		public EmailSender()
			: base(MessageTypeEnum.Email)
		{
		}

		protected override void InitializeSender(MessageDatabase database)
		{
			var mailSetting = database.GetMailSetting();

			_sender = new SmtpClient
			{
				DeliveryMethod = SmtpDeliveryMethod.Network,
				Host = mailSetting.Host,
				Port = mailSetting.Port,
				EnableSsl = mailSetting.EnableSSL,
				UseDefaultCredentials = mailSetting.UseDefaultCredentials
			};

			// Explicit credentials are set only when default credentials are off and a user name
			// is stored; otherwise the client uses default credentials or none.
			if (!mailSetting.UseDefaultCredentials && !string.IsNullOrEmpty(mailSetting.UserName))
			{
				// smtp server requires credentials
				_sender.Credentials = new NetworkCredential(mailSetting.UserName, mailSetting.Password, mailSetting.Domain);
			}
		}

		protected override void FinalizeSender(MessageDatabase database)
		{
			if (_sender != null)
			{
				_sender.Dispose();
				_sender = null;
			}
		}

		/// <summary>
		/// Email has no per-batch limit, so every batch may run.
		/// </summary>
		protected override bool ShouldRun(int count, out string error)
		{
			error = null;
			return true;
		}

		protected override bool SendMessage(Message message, List<DocumentContent> attachments, char recipientSeparator, out string error)
		{
			error = null;
			var ok = true;
			try
			{
				var to = ParseRecipients(message.Recipients, recipientSeparator);

				// With no To recipients, nothing is built or sent and the method still returns
				// true.
				if (!string.IsNullOrEmpty(to))
				{
					var hasAttachments = (attachments != null && attachments.Count > 0);

					var m = new MailMessage();

					m.To.Add(to);

					var cc = ParseRecipients(message.CC, recipientSeparator);
					if (!string.IsNullOrEmpty(cc))
					{
						m.CC.Add(cc);
					}

					var bcc = ParseRecipients(message.BCC, recipientSeparator);
					if (!string.IsNullOrEmpty(bcc))
					{
						m.Bcc.Add(bcc);
					}

					var sender = message.Sender;
					if (!string.IsNullOrEmpty(sender))
					{
						m.From = new MailAddress(sender);
					}

					m.IsBodyHtml = message.IsHtml;
					m.Subject = message.Subject;
					m.Body = message.MessageText;

					List<MemoryStream> attachmentContents = null;

					if (hasAttachments)
					{
						attachmentContents = new List<MemoryStream>();

						foreach (var item in attachments)
						{
							var s = new MemoryStream(item.ContentBLOB);
							attachmentContents.Add(s);

							m.Attachments.Add(new Attachment(s, item.Name, item.MimeType));
						}
					}

					_sender.Send(m);

					if (hasAttachments)
					{
						// clean up
						foreach (var s in attachmentContents)
						{
							s.Close();
							s.Dispose();
						}
					}
				}
			}
			catch (Exception ex)
			{
				// The error text joins the outer and first inner exception messages with a space
				// and goes into the retry trace.
				error = ex.Message;
				if (ex.InnerException != null)
				{
					error = string.Concat(error, " ", ex.InnerException.Message);
				}
				ok = false;
			}

			return ok;
		}

		private static string ParseRecipients(string dbRecipients, char targetSeparator)
		{
			if (!string.IsNullOrEmpty(dbRecipients))
			{
				string recipients;

				if (TryParseRecipients(dbRecipients, targetSeparator, ',', out recipients))
				{
					return recipients;
				}

				if (TryParseRecipients(dbRecipients, targetSeparator, ';', out recipients))
				{
					return recipients;
				}
			}

			return dbRecipients;
		}

		private static bool TryParseRecipients(string dbRecipients, char targetSeparator, char separator, out string recipients)
		{
			var b = new StringBuilder();

			var found = false;

			// The test is greater than zero, so a separator only at index 0 does not count.
			// RemoveEmptyEntries drops the empty pieces left by doubled separators.
			if (dbRecipients.IndexOf(separator) > 0)
			{
				found = true;

				var r = dbRecipients.Split(new char[] { separator }, StringSplitOptions.RemoveEmptyEntries);

				for (int n = 0; n < r.Length; n++)
				{
					if (n > 0)
					{
						b.Append(targetSeparator);
					}

					b.Append(r[n]);
				}
			}

			recipients = b.ToString();

			return found;
		}
	}
}
