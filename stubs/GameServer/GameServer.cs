// Stands in for the game's service and CDN: POST /json/reply/<Request> answered from the players it keeps, GET files under /cdn.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using JsonFx.Json;
using TelreVo.Game.ServiceModel.Dtos;

namespace TelreVo.Server
{
	/// <summary>
	/// Listens on 127.0.0.1 and answers one request at a time. Each group of requests registers its
	/// handlers by name (see Accounts, Players); names are matched without regard to case.
	/// </summary>
	public class GameServer
	{
		const string ReplyPath = "/json/reply/";
		const string CdnPath = "/cdn";

		readonly HttpListener listener = new HttpListener();
		readonly Dictionary<string, Func<string, HttpListenerContext, object>> handlers = new Dictionary<string, Func<string, HttpListenerContext, object>>();
		readonly Dictionary<string, Func<string, object>> adminCalls = new Dictionary<string, Func<string, object>>();
		readonly string cdnFolder;
		string refusal = "";

		public readonly PlayerStore Store = new PlayerStore();
		public readonly ServerGameData Data;
		public string Url { get; private set; }

		public GameServer(string resourcesFolder, string cdnFolder)
		{
			Data = new ServerGameData(resourcesFolder);
			this.cdnFolder = cdnFolder;
			Accounts.Register(this);
			Players.Register(this);
			WorldMap.Register(this);
			Friends.Register(this);
			Inbox.Register(this);
			Rankings.Register(this);
			Shop.Register(this);
			Settings.Register(this);
			Gacha.Register(this);
			LunchBox.Register(this);
			Stages.Register(this);
			Map.Register(this);
			Events.Register(this);
			Multiplayer.Register(this);
			Relay.Register(this);
		}

		/// <summary>
		/// A request anyone may send: its body read into TRequest, the reply written as JSON.
		/// </summary>
		public void Add<TRequest>(string name, Func<TRequest, HttpListenerContext, object> handler)
		{
			handlers[name.ToLowerInvariant()] = (body, context) => handler(JsonReader.Deserialize<TRequest>(body), context);
		}

		/// <summary>
		/// A request of a signed-in player, found by the ss-id cookie. A session that a later login of
		/// the same account replaced gets DRSTATUS MultipleLogin; an unknown one is refused (ReAuth).
		/// </summary>
		public void Add<TRequest, TReply>(string name, Func<TRequest, Account, TReply> handler) where TReply : new()
		{
			Add<TRequest>(name, (request, context) =>
			{
				bool replaced;
				Account account = Store.FindSession(context.Request.Headers["Cookie"], out replaced);
				if (account != null)
				{
					return handler(request, account);
				}
				if (replaced)
				{
					context.Response.AddHeader("DRSTATUS", "MultipleLogin");
				}
				return Refused<TReply>(OperationStatus.ReAuth);
			});
		}

		/// <summary>
		/// An admin call: a form POSTed to /&lt;name&gt; at the service's root, naming its player by PlayerId.
		/// A null reply (no such player) is 404.
		/// </summary>
		public void AddAdmin(string name, Func<string, object> handler)
		{
			adminCalls[name.ToLowerInvariant()] = handler;
		}

		/// <summary>
		/// A reply with its status (Status or status) set to a refusal.
		/// </summary>
		static TReply Refused<TReply>(OperationStatus status) where TReply : new()
		{
			TReply reply = new TReply();
			PropertyInfo property = typeof(TReply).GetProperty("Status", BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
			if (property != null && property.PropertyType == typeof(OperationStatus))
			{
				property.SetValue(reply, status);
			}
			return reply;
		}

		public void Start(int port)
		{
			Url = "http://127.0.0.1:" + port + "/";
			listener.Prefixes.Add(Url);
			listener.Start();
			Task.Run(Serve);
		}

		public void Stop()
		{
			listener.Stop();
		}

		async Task Serve()
		{
			while (listener.IsListening)
			{
				try
				{
					Answer(await listener.GetContextAsync());
				}
				catch (Exception)
				{
					// Stopped, or a request that the listener has already turned away (411).
				}
			}
		}

		void Answer(HttpListenerContext context)
		{
			string path = Regex.Replace(context.Request.Url.AbsolutePath, "/+", "/");
			byte[] bytes = null;
			refusal = "";
			try
			{
				if (path.StartsWith(ReplyPath, StringComparison.OrdinalIgnoreCase))
				{
					bytes = Reply(path.Substring(ReplyPath.Length).ToLowerInvariant(), context);
				}
				else if (adminCalls.ContainsKey(path.Substring(1).ToLowerInvariant()))
				{
					string form = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
					object reply = adminCalls[path.Substring(1).ToLowerInvariant()](HttpUtility.ParseQueryString(form)["PlayerId"]);
					bytes = reply == null ? null : Encoding.UTF8.GetBytes(JsonWriter.Serialize(reply));
				}
				else if (path.StartsWith(CdnPath) && cdnFolder != null)
				{
					// The CDN root is /cdn/; its uncached variant /cdn.nocache/ is the folder's .nocache.
					string file = Path.Combine(cdnFolder, Uri.UnescapeDataString(path.Substring(CdnPath.Length)).TrimStart('/'));
					if (File.Exists(file))
					{
						bytes = File.ReadAllBytes(file);
					}
				}
				if (bytes == null)
				{
					context.Response.StatusCode = 404;
				}
			}
			catch (Exception e)
			{
				context.Response.StatusCode = 500;
				bytes = Encoding.UTF8.GetBytes(e.Message);
				Console.WriteLine(e);
			}
			Console.WriteLine(context.Request.HttpMethod + " " + path + " " + context.Response.StatusCode + refusal);
			if (bytes != null)
			{
				// Its length given, the reply leaves with its headers in one write: a chunked reply's last chunk, written
				// alone, waited for the client's delayed acknowledgement (about 40 ms a request on a kept-alive connection).
				context.Response.ContentLength64 = bytes.Length;
				context.Response.OutputStream.Write(bytes, 0, bytes.Length);
			}
			context.Response.Close();
		}

		byte[] Reply(string name, HttpListenerContext context)
		{
			Func<string, HttpListenerContext, object> handler;
			if (!handlers.TryGetValue(name, out handler))
			{
				return null;
			}
			string body;
			using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
			{
				body = reader.ReadToEnd();
			}
			object reply = handler(string.IsNullOrEmpty(body) ? "{}" : body, context);
			// A refusal (a failing Status) is logged with the request.
			PropertyInfo status = reply == null ? null : reply.GetType().GetProperty("Status", BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
			refusal = status != null && status.PropertyType == typeof(OperationStatus) && (OperationStatus)status.GetValue(reply) != OperationStatus.Success ? " " + status.GetValue(reply) : "";
			context.Response.ContentType = "application/json";
			return Encoding.UTF8.GetBytes(JsonWriter.Serialize(reply));
		}
	}
}
