namespace Peldevio.Afx.WinService.Messages.Tests
{
	using System;
	using System.Collections.Generic;
	using System.Data.Entity;
	using System.IO;
	using System.Linq;
	using System.Net.Mail;
	using System.Text;
	using Lesnikowski.Mail;
	using MimeKit;
	using MySqlConnector;
	using netDumbster.smtp;
	using Peldevio.Afx.Services;
	using Xunit;

	// the services of stubs/services.sh, as the README's test command starts them
	public class WorkerTests
	{
		private const string ConnectionString = "metadata=res://*/MessageModel.csdl|res://*/MessageModel.ssdl|res://*/MessageModel.msl;provider=System.Data.SqlClient;provider connection string=\"Server=127.0.0.1;Database=dbo;User ID=messages;Password=messages\"";
		private const string Maildir = "/tmp/peldevio-messages/pop3/receiver/Maildir/";

		/// <summary>
		/// Runs once, before any test builds a context, because Entity Framework takes its
		/// configuration before first use.
		/// </summary>
		static WorkerTests()
		{
			DbConfiguration.SetConfiguration(new Stubs.SqlServerStandIn());
		}

		public WorkerTests()
		{
			// xUnit makes a new instance for each test, so every test starts from empty tables;
			// DocumentContent goes before Document so that child rows are removed ahead of their
			// parents.
			Sql("DELETE FROM dbo.DocumentContent; DELETE FROM dbo.Document; DELETE FROM dbo.Message; DELETE FROM dbo.MailSetting; DELETE FROM dbo.SmsSetting; DELETE FROM dbo.MessageTemplate; DELETE FROM dbo.MailingCategoryRecipient");
		}

		[Fact]
		public void EmailSender_SendsPendingEmailsWithAttachments_AndRetriesFailures()
		{
			// The port must match the one seeded into MailSetting below.
			using (var smtp = SimpleSmtpServer.Start(2526))
			{
				// Message 2 has a bad address, 3 is cancelled and 4 is an SMS. Document 2 is
				// cancelled and document 3 belongs to message 2, so only report.txt should reach
				// message 1.
				Sql(@"INSERT INTO dbo.MailSetting (MailSettingID, Host, Port) VALUES (1, '127.0.0.1', 2526);
					INSERT INTO dbo.Message (MessageID, MessageTypeID, Sender, Recipients, CC, BCC, Subject, MessageText, IsHtml, IsCancelled) VALUES
					(1, 1, 'from@example.com', 'a@example.com;b@example.com', 'c@example.com', 'd@example.com', 'Report', '<b>Hi</b>', 1, 0),
					(2, 1, NULL, 'not an address', NULL, NULL, 'Bad', 'x', 0, 0), (3, 1, NULL, 'e@example.com', NULL, NULL, 'Off', 'x', 0, 1),
					(4, 2, NULL, '27820000001', NULL, NULL, NULL, 'sms', 0, 0);
					INSERT INTO dbo.Document (DocumentID, EntityID, ItemID, IsCancelled) VALUES (1, 1, 1, 0), (2, 1, 1, 1), (3, 1, 2, 0);
					INSERT INTO dbo.DocumentContent (DocumentID, Name, MimeType, ContentBLOB) VALUES
					(1, 'report.txt', 'text/plain', 'report'), (2, 'old.txt', 'text/plain', 'old'), (3, 'other.txt', 'text/plain', 'other')");

				// With MaxRetries=1, one failure is enough to cancel message 2.
				var trace = Run(new EmailSender(), "MaxRetries=1", "RecipientSeparator=,");

				// The count of 2 covers messages 1 and 2; the cancelled email and the SMS are not
				// counted.
				Assert.StartsWith("Sent 1 of 2 messages.\nSend Message 2 failed:", trace);
				// Each row reads ID|sent|retries|cancelled: message 2 failed once and is now
				// cancelled, and 3 and 4 are untouched.
				Assert.Equal("1|1|0|False;2|0|1|True;3|0|0|True;4|0|0|False", Sql("SELECT MessageID, SentDate IS NOT NULL, Retries, IsCancelled FROM dbo.Message"));
				var mail = MimeMessage.Load(new MemoryStream(Encoding.UTF8.GetBytes(smtp.ReceivedEmail.Single().Data)));
				Assert.Equal("from@example.com", mail.From.ToString());
				Assert.Equal("a@example.com, b@example.com", mail.To.ToString());
				Assert.Equal("c@example.com", mail.Cc.ToString());
				Assert.Equal("<b>Hi</b>", mail.HtmlBody.Trim());
				Assert.Equal("report.txt", ((MimePart)mail.Attachments.Single()).FileName);
			}
		}

		[Fact]
		public void SmsSender_SendsThroughVodazone()
		{
			// Main starts the listener and returns without waiting, so the server keeps answering
			// for the rest of the process. The & and + in the password fail authentication unless
			// the sender URL-encodes the value.
			Stubs.ClickatellServer.Main(new[] { "127.0.0.1:18025", "user", "s&c+t", "42", "10" });
			SmsVodazone.BaseUrl = "http://127.0.0.1:18025/http/";
			// The second SmsSetting value picks the provider: 1 here, 2 in the Swift test.
			Sql(@"INSERT INTO dbo.SmsSetting VALUES (1, 1, 'user', 's&c+t', '42');
				INSERT INTO dbo.Message (MessageID, MessageTypeID, Recipients, MessageText) VALUES (1, 2, '27820000001', 'Hello'), (2, 2, 'nobody', 'Hello')");

			var trace = Run(new SmsSender(), "MaxRetries=3", "RecipientSeparator=,");

			// "nobody" fails the stub's number check, and the trace carries the text after "ERR:
			// ". One retry stays under MaxRetries=3, so message 2 is not cancelled.
			Assert.Equal("Sent 1 of 2 messages.\nSend Message 2 failed: 105, Invalid Destination Address\n", trace);
			Assert.Equal("1|1|0;2|0|1", Sql("SELECT MessageID, SentDate IS NOT NULL, Retries FROM dbo.Message"));
		}

		[Theory]
		[InlineData("5", "1|1", "Sent 1 of 1 messages.\n")]
		[InlineData("0", "1|0", "Insufficient credits to send sms's. Credits left: 0\n")]
		public void SmsSender_SendsThroughSwift_WhenCreditsSuffice(string credits, string rows, string trace)
		{
			Environment.SetEnvironmentVariable("SWIFT_SMS_CREDITS", credits);
			Sql(@"INSERT INTO dbo.SmsSetting VALUES (1, 2, 'user', NULL, 'ref');
				INSERT INTO dbo.Message (MessageID, MessageTypeID, Recipients, MessageText) VALUES (1, 2, '27820000001', 'Hello')");

			Assert.Equal(trace, Run(new SmsSender(), "MaxRetries=3", "RecipientSeparator=,"));
			Assert.Equal(rows, Sql("SELECT MessageID, SentDate IS NOT NULL FROM dbo.Message"));
		}

		[Fact]
		public void TemplatedEmailSender_CreatesAPendingEmailForEachRecipientOfTheCategory()
		{
			// Template 8 and category 4 are there to prove that only category 3's recipients get
			// mail from template 7.
			Sql(@"INSERT INTO dbo.MessageTemplate VALUES (7, 3, 'news@example.com', 'News', '<p>News</p>', 1), (8, 4, 'x', 'x', 'x', 0);
				INSERT INTO dbo.MailingCategoryRecipient VALUES (3, 'a@example.com'), (3, 'b@example.com'), (4, 'c@example.com')");

			Run(new TemplatedEmailSender(), "MessageTemplateID=7");

			// ORDER BY Recipients keeps the two rows in a fixed order; each expects type 1, HTML
			// set and not yet sent.
			Assert.Equal("1|news@example.com|a@example.com|News|<p>News</p>|True|0;1|news@example.com|b@example.com|News|<p>News</p>|True|0",
				Sql("SELECT MessageTypeID, Sender, Recipients, Subject, MessageText, IsHtml, SentDate IS NOT NULL FROM dbo.Message ORDER BY Recipients"));
		}

		[Theory]
		[InlineData("127.0.0.1")] // APOP
		[InlineData("127.0.0.2")] // USER and PASS
		public void EmailReceiver_DeletesTheMessagesItAccepts(string host)
		{
			// Clears cur, new and tmp so that messages from earlier runs can't be received.
			foreach (var f in Directory.GetFiles(Maildir, "*", SearchOption.AllDirectories))
			{
				File.Delete(f);
			}
			// Expects the HTML from the related part as the body. The expected names show the
			// fallbacks: "notes" has no extension and no content type, so it gets .plain; the
			// inline image has no file name, so it gets a generated one.
			Deliver("1", "From: Ann <ann@example.com>\nTo: bob@example.com, cy@example.com\nSubject: Report\nImportance: high\nContent-Type: multipart/mixed; boundary=m\n\n--m\nContent-Type: multipart/related; boundary=r\n\n--r\nContent-Type: text/html\n\n<p>Hi</p>\n--r\nContent-Type: image/png\nContent-Transfer-Encoding: base64\n\niVBORw0KGgo=\n--r--\n--m\nContent-Type: text/plain\nContent-Disposition: attachment; filename=report.txt\n\nreport\n--m\nContent-Disposition: attachment; filename=notes\n\nn\n--m--\n");
			// OnReceive refuses the subject "Keep", so this message should stay on the server.
			Deliver("2", "From: dan@example.com\nTo: bob@example.com\nSubject: Keep\n\nplain\n");
			var receiver = new Receiver();

			Run(receiver, "Host=" + host, "User=receiver", "Password=secret");

			var m = receiver.Received[0];
			Assert.Equal(new object[] { "ann@example.com", "bob@example.com,cy@example.com", null, "Report", MailPriority.High, true, "<p>Hi</p>" },
				new object[] { m.From, m.To, m.CC, m.Subject, m.Priority, m.IsBodyHtml, m.Body.Trim() });
			Assert.Equal(new[] { "report.txt text/plain 6", "notes.plain text/plain 1", "image2.png image/png 8" }, m.Attachments.Select(a => a.FullName + " " + a.MimeType + " " + a.Length));
			Assert.Equal(new object[] { "Keep", MailPriority.Normal, false, "plain" }, new object[] { receiver.Received[1].Subject, receiver.Received[1].Priority, receiver.Received[1].IsBodyHtml, receiver.Received[1].Body.Trim() });
			Assert.Single(Directory.GetFiles(Maildir + "cur"));
			// No POP3 server is started on this host, so the worker must report the failure in its
			// trace rather than throw.
			Assert.NotNull(Run(new Receiver(), "Host=127.0.0.9", "User=receiver", "Password=secret"));
		}

		[Fact]
		public void Pop3Extensions_MapsLowImportanceToLowPriority()
		{
			Assert.Equal(MailPriority.Low, Importance.Low.ToPriority());
		}

		/// <summary>
		/// ConnectionString is set first, so a passed setting could replace it. Split at the first
		/// '=' only, so "a=b=c" gives key a and value b=c.
		/// </summary>
		private static string Run(Worker worker, params string[] settings)
		{
			worker.Settings["ConnectionString"] = ConnectionString;
			foreach (var pair in settings.Select(s => s.Split('=', 2)))
			{
				worker.Settings[pair[0]] = pair[1];
			}
			((IExecutable)worker).Run();
			return worker.TraceInfo;
		}

		/// <summary>
		/// Writing into tmp and then moving into new means the POP3 server never sees a
		/// half-written file.
		/// </summary>
		private static void Deliver(string name, string message)
		{
			File.WriteAllText(Maildir + "tmp/" + name, message);
			File.Move(Maildir + "tmp/" + name, Maildir + "new/" + name);
		}

		/// <summary>
		/// Only the first result set is read, which is enough because each query here is one
		/// SELECT; other statements return "". Values are joined by '|' and rows by ';', with NULL
		/// as empty, so rows (1,1,0) and (2,0,1) give "1|1|0;2|0|1".
		/// </summary>
		private static string Sql(string sql)
		{
			var rows = new List<string>();
			using (var connection = new MySqlConnection("Server=127.0.0.1;Database=dbo;User ID=messages;Password=messages"))
			{
				connection.Open();
				using (var reader = new MySqlCommand(sql, connection).ExecuteReader())
				{
					while (reader.Read())
					{
						rows.Add(string.Join("|", Enumerable.Range(0, reader.FieldCount).Select(i => Convert.ToString(reader.GetValue(i)))));
					}
				}
			}
			return string.Join(";", rows);
		}

		/// <summary>
		/// Records every message it is handed and accepts all of them except the one with the
		/// subject "Keep", which stays undeleted.
		/// </summary>
		private class Receiver : EmailReceiver
		{
			public List<Pop3Message> Received = new List<Pop3Message>();

			protected override void OnBeginReceive()
			{
			}

			protected override void OnEndReceive()
			{
			}

			protected override bool OnReceive(Pop3Message message)
			{
				Received.Add(message);
				return message.Subject != "Keep";
			}
		}
	}
}
