/*
 * ISmsSender over an HTTP GET interface. Each action is a request that carries the user, password
 * and API ID, and ReplyOk splits each text reply into a success flag and a payload. The
 * constructor authenticates at once and throws on failure. Credits queries the balance, and Send
 * submits a message and then queries its status by the returned ID.
 */
using System;
using System.Net;
using Interop.Clickatell;

namespace Peldevio.Afx.WinService.Messages
{
	public class SmsVodazone : ISmsSender
	{
		public static string BaseUrl = "https://api.clickatell.com/http/";

		private string ApiID { get; set; }
		private string UserName { get; set; }
		private string Password { get; set; }

		public SmsVodazone(string apiID, string userName, string password)
		{
			try
			{
				this.ApiID = apiID;
				this.UserName = userName;
				this.Password = password;

				var s = Authenticate();

				string message;
				if (!ReplyOk(s, "OK: ", out message))
				{
					throw new Exception(message);
				}
			}

			catch (Exception ex)
			{ 
				// Rethrows with only the innermost message, so the caller sees the root cause
				// text.
				throw new Exception(GetInnermostMessage(ex));
			}
		}

		public int Credits
		{
			get
			{
				var balance = QueryBalance();

				string message;
				if (ReplyOk(balance, "Credit: ", out message))
				{
					// A reply of "Credit: 12.5" yields "12.5", which is truncated to 12; an error
					// reply gives 0.
					if (message.Contains("."))
					{
						message = message.Substring(0, message.IndexOf("."));
					}
					return (int)float.Parse(message);
				}
				return 0;
			}
		}

		public bool Send(string message, string cellNumber, out string error)
		{
			var ok = true;

			try
			{
				string text;
				var reply = SendMsg(message, cellNumber);

				if (ReplyOk(reply, "ID: ", out text))
				{
					// The payload after "ID: " is the message ID used to look up delivery status.
					reply = QueryMsg(text);

					if (ReplyOk(reply, "Status: ", out text))
					{
						var status = (eSMSMsgStatus)int.Parse(text);
						// The status name is returned in error even on success; statuses not
						// listed leave ok true.
						error = status.ToString();

						switch (status)
						{
							case eSMSMsgStatus.E_UNKNOWN:
							case eSMSMsgStatus.E_QUEUED:
							case eSMSMsgStatus.E_FUTURE:
							case eSMSMsgStatus.E_BUFFERED:
							case eSMSMsgStatus.E_RECEIVED:
							case eSMSMsgStatus.E_RECEIVED_BY_RECPIENT:
								ok = true;
								break;

							case eSMSMsgStatus.E_CANCELED_USER_REQ:
							case eSMSMsgStatus.E_ERROR:
							case eSMSMsgStatus.E_EXPIRED:
							case eSMSMsgStatus.E_UNABLE_TO_CONTACT:
							case eSMSMsgStatus.E_UNDELIVERABLE:
								ok = false;
								break;
						}
					}

					else
					{
						error = text;
						ok = false;
					}
				}

				else
				{
					error = text;
					ok = false;
				}
			}

			catch (Exception ex)
			{
				error = GetInnermostMessage(ex);
				ok = false;
			}

			return ok;
		}

		/// <summary>
		/// An "ERR: " anywhere makes the reply a failure, with the text after it as the message.
		/// Otherwise the reply succeeds with the text after the tag, or the whole reply if the tag
		/// is absent: "ID: abc" with tag "ID: " gives "abc". Null or empty replies fail with a null
		/// message.
		/// </summary>
		private static bool ReplyOk(string reply, string tag, out string message)
		{
			message = null;

			if (!string.IsNullOrEmpty(reply))
			{
				var n = reply.IndexOf("ERR: ");

				if (n == -1)
				{
					n = reply.IndexOf(tag);

					message = (n == -1) ? reply : reply.Substring(n + tag.Length);

					return true;
				}

				else
				{
					message = reply.Substring(n + 5);
				}
			}

			return false;
		}

		/// <summary>
		/// Follows InnerException to the end of the chain.
		/// </summary>
		public string GetInnermostMessage(Exception ex)
		{
			if (ex.InnerException == null)
				return ex.Message;

			return GetInnermostMessage(ex.InnerException);
		}

		private string Authenticate()
		{
			return RequestGET("auth", "");
		}

		private string QueryBalance() 
		{
			return RequestGET("getbalance", "");
		}

		private string SendMsg(string message, string cellNumber) 
		{
			return RequestGET("sendmsg", "to=" + Uri.EscapeDataString(cellNumber ?? "") + "&text=" + Uri.EscapeDataString(message ?? ""));
		}

		private string QueryMsg(string apiMsgID) 
		{
			return RequestGET("querymsg", "apimsgid=" + apiMsgID);
		}

		public string RequestGET(string action, string queryString) 
		{
			try 
			{
				// Credentials are escaped into the query string; the action-specific part is
				// appended after an ampersand even when it is empty.
				var requestURL = string.Format("{0}{1}?user={2}&password={3}&api_id={4}", BaseUrl, action, Uri.EscapeDataString(UserName ?? ""), Uri.EscapeDataString(Password ?? ""), Uri.EscapeDataString(ApiID ?? ""));
				requestURL += "&" + queryString;
      
				var request = (HttpWebRequest)WebRequest.Create(requestURL);
				request.KeepAlive = false;
				request.ProtocolVersion = HttpVersion.Version10;
				request.Method = "GET";

				var response = request.GetResponse();

				using (var reader = new System.IO.StreamReader(response.GetResponseStream()))
				{
					return reader.ReadToEnd();
				}
			} 
				 
			catch (Exception ex) 
			{
				// Transport failures become "ERR: " replies, so ReplyOk treats them like provider
				// errors.
				return "ERR: " + GetInnermostMessage(ex);
			}
		}
	}
}
