/*
 * Data access for the message services: wraps MessageContext with queries for settings, pending
 * messages and their attachments.
 */
namespace Peldevio.Afx.WinService.Messages
{
	using Peldevio.Afx.ComponentModel;
	using System.Linq;

	public class MessageDatabase : Database<MessageContext>
	{
		/// <summary>
		/// Zero means not yet looked up; see MessageEntityID.
		/// </summary>
		private int _messageEntityID;

		public MessageDatabase(string efConnectionString)
			: base(new MessageContext(efConnectionString))
        {
        }

		public int MessageEntityID
		{
			get
			{
				// Looked up once through a SQL function and cached. If the lookup yields 0, the
				// query runs again on every read.
				if (_messageEntityID == 0)
				{
					_messageEntityID = Context.Database.SqlQuery<int>("SELECT [System].[GetEntityID]('message')").FirstOrDefault();
				}
				return _messageEntityID;
			}
		}

		public MailSetting GetMailSetting()
		{
			// Settings live in a single row with ID 1.
			return GetByID<MailSetting>(1);
		}

		public SmsSetting GetSmsSetting()
		{
			return GetByID<SmsSetting>(1);
		}

		public IQueryable<Message> GetPendingMessages(MessageTypeEnum messageType)
		{
			// Returns unsent, uncancelled messages of one type, newest first. The query runs when
			// it is enumerated.
			return from q in Context.Messages
				   where !q.IsCancelled &&
					   q.MessageTypeID == (byte)messageType &&
					   q.SentDate == null
				   orderby q.CreatedDate descending
				   select q;
		}

		public IQueryable<DocumentContent> GetAttachments(Message message)
		{
			return from d in Context.DocumentContents
				   where !d.Document.IsCancelled &&
						 d.Document.EntityID == MessageEntityID &&
						 d.Document.ItemID == message.MessageID
				   select d;
		}

		public void CreateTemplatedEmails(int templateID)
		{
			Context.Pr_MessageCreateTemplatedEmails(templateID);
		}
	}
}
