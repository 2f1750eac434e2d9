// Stand-in for Lesnikowski's Mail.dll (Lesnikowski.Client and Lesnikowski.Mail), which is not served: the members
// that EmailReceiver and Pop3Extensions call, handing on to MailKit (POP3) and MimeKit (parsing).
namespace Lesnikowski.Client
{
	using System.IO;
	using MailKit.Net.Pop3;
	using MailKit.Security;

	public class Pop3
	{
		private readonly Pop3Client _client = new Pop3Client();

		public string User { get; set; }
		public string Password { get; set; }
		public int MessageCount { get; private set; }

		public bool HasTimeStamp
		{
			get { return _client.Capabilities.HasFlag(Pop3Capabilities.Apop); }
		}

		public void Connect(string host)
		{
			_client.Connect(host, 110, SecureSocketOptions.None);
		}

		public void APOPLogin()
		{
			_client.Authenticate(User, Password);
		}

		public void Login()
		{
			// USER and PASS: no SASL mechanism, no APOP
			_client.AuthenticationMechanisms.Clear();
			_client.Capabilities &= ~Pop3Capabilities.Apop;
			_client.Authenticate(User, Password);
		}

		public void GetAccountStat()
		{
			MessageCount = _client.GetMessageCount();
		}

		public byte[] GetMessage(int number)
		{
			using (var s = new MemoryStream())
			{
				_client.GetStream(number - 1).CopyTo(s);
				return s.ToArray();
			}
		}

		public void DeleteMessage(int number)
		{
			_client.DeleteMessage(number - 1);
		}

		public void Close(bool forceQuit)
		{
			if (_client.IsConnected)
			{
				_client.Disconnect(true);
			}
		}
	}
}

namespace Lesnikowski.Mail
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using MimeKit;

	public enum Importance
	{
		Low,
		Normal,
		High
	}

	public class MailException : Exception
	{
		public MailException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}

	public class MailBox
	{
		public string Address { get; set; }
	}

	public class MailBoxList : List<MailBox>
	{
		public MailBoxList(InternetAddressList list)
		{
			AddRange(list.Mailboxes.Select(m => new MailBox { Address = m.Address }));
		}
	}

	public class MimeData
	{
		public MimeData(MimePart part)
		{
			using (var s = new MemoryStream())
			{
				part.Content.DecodeTo(s);
				Data = s.ToArray();
			}
			ContentType = new MimeContentType { TypeName = part.ContentType.MediaType, SubtypeName = part.ContentType.MediaSubtype };
			ContentDisposition = new MimeContentDisposition { FileName = part.FileName };
		}

		public byte[] Data { get; }
		public MimeContentType ContentType { get; }
		public MimeContentDisposition ContentDisposition { get; }
	}

	public class MimeContentType
	{
		public string TypeName { get; set; }
		public string SubtypeName { get; set; }
	}

	public class MimeContentDisposition
	{
		public string FileName { get; set; }
	}

	public class SimpleMailMessage
	{
		public MailBox From { get; private set; }
		public MailBox Sender { get; private set; }
		public MailBoxList To { get; private set; }
		public MailBoxList Cc { get; private set; }
		public MailBoxList Bcc { get; private set; }
		public MailBoxList ReplyTo { get; private set; }
		public Importance Importance { get; private set; }
		public DateTime Date { get; private set; }
		public string Subject { get; private set; }
		public MimeData HtmlData { get; private set; }
		public string HtmlDataString { get; private set; }
		public string TextDataString { get; private set; }
		public List<MimeData> Attachments { get; private set; }
		public List<MimeData> Visuals { get; private set; }

		public static SimpleMailMessage Parse(byte[] data)
		{
			MimeMessage m;
			try
			{
				m = MimeMessage.Load(new MemoryStream(data));
			}
			catch (FormatException ex)
			{
				throw new MailException(ex.Message, ex);
			}

			var html = m.BodyParts.OfType<TextPart>().FirstOrDefault(p => p.IsHtml && !p.IsAttachment);
			var from = m.From.Mailboxes.FirstOrDefault();

			return new SimpleMailMessage
			{
				From = (from == null) ? null : new MailBox { Address = from.Address },
				Sender = (m.Sender == null) ? null : new MailBox { Address = m.Sender.Address },
				To = new MailBoxList(m.To),
				Cc = new MailBoxList(m.Cc),
				Bcc = new MailBoxList(m.Bcc),
				ReplyTo = new MailBoxList(m.ReplyTo),
				Importance = (Importance)m.Importance,
				Date = m.Date.DateTime,
				Subject = m.Subject,
				HtmlData = (html == null) ? null : new MimeData(html),
				HtmlDataString = m.HtmlBody,
				TextDataString = m.TextBody,
				Attachments = m.Attachments.OfType<MimePart>().Select(p => new MimeData(p)).ToList(),
				Visuals = m.BodyParts.OfType<MimePart>().Where(p => !p.IsAttachment && !(p is TextPart)).Select(p => new MimeData(p)).ToList()
			};
		}
	}
}
