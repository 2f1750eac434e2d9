/*
 * Converts a parsed mail message into a Pop3Message for EmailReceiver. Addresses become
 * comma-joined strings, the HTML body wins over plain text when present, and regular and inline
 * attachments both become FileObject entries.
 */
namespace Peldevio.Afx.WinService.Messages
{
	using Lesnikowski.Mail;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Text;
	using Peldevio.Afx.ComponentModel;
	using System.Net.Mail;

	public static class Pop3Extensions
	{
		public static Pop3Message ToPop3Message(this SimpleMailMessage mail)
		{
			return new Pop3Message()
			{
				Bcc = mail.Bcc.ToStringSafe(),
				CC = mail.Cc.ToStringSafe(),
				From = mail.From.ToStringSafe(),
				ReplyTo = mail.ReplyTo.ToStringSafe(),
				Sender = mail.Sender.ToStringSafe(),
				To = mail.To.ToStringSafe(),
				Priority = mail.Importance.ToPriority(),
				DateSent = mail.Date,
				Subject = mail.Subject,
				IsBodyHtml = (mail.HtmlData != null),
				Body = (mail.HtmlData == null) ? mail.TextDataString : mail.HtmlDataString,
				Attachments = mail.GetAttachments()
			};
		}

		/// <summary>
		/// One counter runs across both lists so fallback names stay distinct: two attachments and
		/// one visual get indexes 0, 1 and 2.
		/// </summary>
		public static List<FileObject> GetAttachments(this SimpleMailMessage mail)
		{
			var attachments = new List<FileObject>();
			int n = 0;

			for (int i = 0; i < mail.Attachments.Count; i++, n++)
			{
				attachments.Add(mail.Attachments[i].ToFileObject(n));
			}

			if (mail.Visuals != null && mail.Visuals.Count > 0)
			{
				for (int i = 0; i < mail.Visuals.Count; i++, n++)
				{
					attachments.Add(mail.Visuals[i].ToFileObject(n));
				}
			}

			return attachments;
		}

		/// <summary>
		/// Splits the file name at its last dot: "report.final.pdf" gives Name "report.final" and
		/// Extension "pdf". With no file name, an image/png part at index 2 becomes "image2" with
		/// extension "png". A name without a dot keeps the name and takes the subtype as its
		/// extension.
		/// </summary>
		public static FileObject ToFileObject(this MimeData mailAttachment, int n)
		{
			var content = mailAttachment.Data;
			var mimeType = mailAttachment.ContentType.TypeName + "/" + mailAttachment.ContentType.SubtypeName;
			var fileName = mailAttachment.ContentDisposition.FileName;
			string extension;

			if (string.IsNullOrEmpty(fileName))
			{
				extension = mailAttachment.ContentType.SubtypeName;
				fileName = mailAttachment.ContentType.TypeName + n;
			}

			else if (fileName.LastIndexOf('.') < 0)
			{
				extension = mailAttachment.ContentType.SubtypeName;
			}

			else
			{
				extension = fileName.Substring(fileName.LastIndexOf('.'), fileName.Length - fileName.LastIndexOf('.'));
				extension = extension.Remove(0, 1);
				fileName = fileName.Remove(fileName.LastIndexOf('.'), fileName.Length - fileName.LastIndexOf('.'));
			}

			return new FileObject()
			{
				Content = content,
				Length = content.Length,
				MimeType = mimeType,
				Extension = extension,
				Name = fileName,
				FullName = fileName + '.' + extension
			};
		}

		/// <summary>
		/// Any unrecognised importance maps to normal priority.
		/// </summary>
		public static MailPriority ToPriority(this Importance importance)
		{
			switch (importance)
			{
				case Importance.High:
					return MailPriority.High;

				case Importance.Low:
					return MailPriority.Low;

				case Importance.Normal:
					return MailPriority.Normal;

				default:
					return MailPriority.Normal;
			}
		}

		public static string ToStringSafe(this MailBox mailBox)
		{
			// Only the address is kept; display names are dropped.
			return (mailBox == null) ? null : mailBox.Address;
		}

		/// <summary>
		/// A null or empty list yields null rather than an empty string.
		/// </summary>
		public static string ToStringSafe(this MailBoxList mailBoxList)
		{
			if (mailBoxList != null && mailBoxList.Count > 0)
			{
				var s = new StringBuilder();

				foreach (var m in mailBoxList)
				{
					if (s.Length > 0)
					{
						s.Append(',');
					}

					s.Append(m.ToStringSafe());
				}

				return s.ToString();
			}

			return null;
		}
	}
}
