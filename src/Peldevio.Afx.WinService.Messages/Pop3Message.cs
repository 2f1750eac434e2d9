/*
 * A received email flattened into plain values: address lists as comma-joined strings, the
 * importance as a MailPriority, one body with its HTML flag, and attachments as FileObjects.
 */
namespace Peldevio.Afx.WinService.Messages
{
	using System;
	using System.Collections.Generic;
	using System.Net.Mail;
	using Peldevio.Afx.ComponentModel;

	/// <summary>
	/// An email message received over POP3.
	/// </summary>
	public class Pop3Message
	{
		public string Bcc { get; set; }
		public string CC { get; set; }
		public string From { get; set; }
		public string ReplyTo { get; set; }
		public string Sender { get; set; }
		public string To { get; set; }
		public MailPriority Priority { get; set; }
		public DateTime DateSent { get; set; }
		public string Subject { get; set; }
		public bool IsBodyHtml { get; set; }
		public string Body { get; set; }
		public List<FileObject> Attachments { get; set; }
	}
}
