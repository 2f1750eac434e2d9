namespace Peldevio.Afx.WinService.Messages.Example
{
	using System;
	using System.Data.Entity;
	using System.Linq;
	using Peldevio.Afx.Services;

	/// <summary>
	/// Does the service host's part: dotnet run --project example -- WORKER key=value ...
	/// creates the worker, puts the pairs into its Settings, runs it and prints its TraceInfo.
	/// </summary>
	public static class Program
	{
		public static void Main(string[] args)
		{
			// Must come before any DbContext is used, because Entity Framework locks its
			// configuration at that point.
			DbConfiguration.SetConfiguration(new Stubs.SqlServerStandIn());

			// Other names resolve in MessageSender's assembly, and an unknown name throws.
			var worker = (args[0] == "EmailReceiver") ? new ConsoleEmailReceiver()
				: (Worker)Activator.CreateInstance(typeof(MessageSender).Assembly.GetType("Peldevio.Afx.WinService.Messages." + args[0], true));

			// Splits at the first '=' only, so values may contain '='. An argument without '='
			// throws.
			foreach (var pair in args.Skip(1).Select(a => a.Split('=', 2)))
			{
				worker.Settings[pair[0]] = pair[1];
			}

			// BaseUrl is static, so this changes every SmsVodazone use in the process.
			if (worker.Settings.TryGetValue("ClickatellUrl", out var url))
			{
				SmsVodazone.BaseUrl = url;
			}

			((IExecutable)worker).Run();
			Console.WriteLine(worker.TraceInfo);
		}
	}

	/// <summary>
	/// The caller's part of EmailReceiver: prints each message and accepts it.
	/// </summary>
	public class ConsoleEmailReceiver : EmailReceiver
	{
		protected override void OnBeginReceive()
		{
		}

		protected override void OnEndReceive()
		{
		}

		protected override bool OnReceive(Pop3Message message)
		{
			Console.WriteLine("From: {0}\nTo: {1}\nSubject: {2}\n{3}", message.From, message.To, message.Subject, message.Body);

			foreach (var a in message.Attachments)
			{
				Console.WriteLine("Attachment: {0} ({1}, {2} bytes)", a.FullName, a.MimeType, a.Length);
			}

			return true;
		}
	}
}
