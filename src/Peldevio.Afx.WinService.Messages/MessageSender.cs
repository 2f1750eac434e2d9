/*
 * Runs one batch of pending messages of a single type through a transport that a subclass
 * supplies. Run opens a MessageDatabase and calls InitializeSender. It then gates the whole batch
 * with ShouldRun and calls SendMessage for each message. FinalizeSender runs in a finally block,
 * so subclasses may hold transport state between these calls. Each message is stamped as sent or
 * has its retry count raised, all changes are saved together at the end, and the outcome is
 * reported through TraceInfo.
 */
namespace Peldevio.Afx.WinService.Messages
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Text;
	using Peldevio.Afx.ComponentModel;
	using Peldevio.Afx.Services;

	/// <summary>
	/// A service to send messages using the various providers' APIs.
	/// </summary>
	public abstract class MessageSender : Worker, IExecutable
	{
		private readonly MessageTypeEnum _messageType;

		protected MessageSender(MessageTypeEnum messageType)
		{
			_messageType = messageType;
		}

		protected abstract void InitializeSender(MessageDatabase database);

		protected abstract void FinalizeSender(MessageDatabase database);

		protected abstract bool ShouldRun(int count, out string error);

		protected abstract bool SendMessage(Message message, List<DocumentContent> attachments, char recipientSeparator, out string error);

		protected MessageTypeEnum MessageType
		{
			get { return _messageType; }
		}

		public void Run()
		{
			var traceBuilder = new StringBuilder();

			using (var database = new MessageDatabase(Settings["ConnectionString"]))
			{
				try
				{
					InitializeSender(database);

					// Settings are parsed without checks: a missing or non-numeric MaxRetries, or
					// an empty RecipientSeparator, throws out of Run after FinalizeSender runs.
					var maxRetries = int.Parse(Settings["MaxRetries"]);

					var recipientSeparator = Settings["RecipientSeparator"][0];

					var messages = database.GetPendingMessages(MessageType).ToList();

					if (messages.Count > 0)
					{
						string error;

						if (!ShouldRun(messages.Count, out error))
						{
							traceBuilder.AppendLine(error);
						}

						else
						{
							var sentCount = 0;

							foreach (var m in messages)
							{
								List<DocumentContent> attachments = null;

								if (MessageType == MessageTypeEnum.Email)
								{
									attachments = database.GetAttachments(m).ToList();
								}

								if (SendMessage(m, attachments, recipientSeparator, out error))
								{
									sentCount++;
									m.SentDate = DateTime.Now;
								}

								else
								{
									traceBuilder.AppendFormat("Send Message {0} failed: {1}", m.MessageID, error);
									traceBuilder.AppendLine();
									m.Retries = m.Retries + 1;

									// With MaxRetries 3, a message failing for the third time
									// reaches Retries 3 and is cancelled, so GetPendingMessages
									// skips it afterwards.
									if (m.Retries >= maxRetries)
									{
										m.IsCancelled = true;
									}
								}

								m.UpdatedByID = UserID;
								m.UpdatedDate = DateTime.Now;

								database.Update(m);
							}

							database.Save();

							// The summary line is placed ahead of the per-message failures.
							traceBuilder.Insert(0, string.Format("Sent {0} of {1} messages.\n", sentCount, messages.Count));
						}
					}
				}

				finally
				{
					FinalizeSender(database);
				}
			}

			TraceInfo = traceBuilder.ToString();
		}
	}
}
