// Stand-in for Clickatell's HTTP API (https://api.clickatell.com/http/), which can't be reached here: one account
// that answers auth, getbalance, sendmsg and querymsg as that API does, and prints each message it accepts.
// dotnet run --project stubs -- 127.0.0.1:PORT USER PASSWORD API_ID CREDIT
namespace Stubs
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Net;
	using System.Text;
	using System.Threading.Tasks;

	public static class ClickatellServer
	{
		public static Task Main(string[] args)
		{
			var credit = int.Parse(args[4]);
			var statuses = new Dictionary<string, string>();
			var listener = new HttpListener();
			listener.Prefixes.Add("http://" + args[0] + "/http/");
			listener.Start();

			return Task.Run(() =>
			{
				while (true)
				{
					var context = listener.GetContext();
					var q = context.Request.QueryString;
					string reply;

					// Here every call must carry user, password and api_id; Clickatell's API also
					// accepts the session id from auth in their place.
					if (q["user"] != args[1] || q["password"] != args[2] || q["api_id"] != args[3])
					{
						reply = "ERR: 001, Authentication failed";
					}
					else switch (context.Request.Url.Segments.Last())
					{
						case "auth":
							reply = "OK: " + Guid.NewGuid().ToString("N");
							break;
						case "getbalance":
							reply = "Credit: " + credit;
							break;
						case "sendmsg":
							if (!long.TryParse(q["to"], out _))
							{
								reply = "ERR: 105, Invalid Destination Address";
							}
							else if (credit <= 0)
							{
								reply = "ERR: 301, No Credit Left";
							}
							else
							{
								var id = Guid.NewGuid().ToString("N");
								credit--;
								statuses[id] = "003";
								Console.WriteLine("SMS {0} to {1}: {2}", id, q["to"], q["text"]);
								reply = "ID: " + id;
							}
							break;
						case "querymsg":
							var apiMsgID = q["apimsgid"] ?? "";
							// Each accepted message stays at status 003 here, whereas Clickatell's
							// service moves a message's status on as it is delivered.
							reply = statuses.TryGetValue(apiMsgID, out var status) ? "ID: " + apiMsgID + " Status: " + status : "ERR: 116, Invalid Unique Message ID";
							break;
						default:
							reply = "ERR: 002, Unknown request";
							break;
					}

					var bytes = Encoding.UTF8.GetBytes(reply);
					context.Response.OutputStream.Write(bytes, 0, bytes.Length);
					context.Response.Close();
				}
			});
		}
	}
}
