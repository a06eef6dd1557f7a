// Stands in for the service's account requests: GetServiceUrl, KeepAlive, CreateUser and auth/credentials.
using System;
using System.Net;
using JsonFx.Json;
using TelreVo.Game.ServiceModel.Dtos;

namespace TelreVo.Server
{
	public static class Accounts
	{
		public static void Register(GameServer server)
		{
			// The service's own base address, which the client then posts to.
			server.Add<GetServiceUrl>("GetServiceUrl", (request, context) => context.Request.Url.GetLeftPart(UriPartial.Authority) + "/");

			server.Add<KeepAlive>("KeepAlive", (request, context) => new KeepAliveResponseDto { status = OperationStatus.Success });

			// A new device's credentials with its player in the start state; a name already taken keeps its account.
			server.Add<CreateUser>("CreateUser", (request, context) =>
			{
				if (server.Store.Find(request.Username) == null)
				{
					server.Store.Add(Players.Create(request, server.Data, server.Store.Count + 1));
				}
				return new CreateUserResponseDto();
			});

			// The connect record travels as JSON in UserName. A good password opens a session, handed
			// out in the body and as the ss-id cookie; a wrong one gets no session.
			server.Add<AuthenticateUser>("auth/credentials", (request, context) =>
			{
				ConnectDto connect = JsonReader.Deserialize<ConnectDto>(request.UserName);
				Account account = server.Store.Find(connect.UserName);
				if (account == null || account.Password != request.Password)
				{
					return new AuthenticateUserResponse { ResponseStatus = new ResponseStatus("Unauthorized", "Invalid UserName or Password") };
				}
				string session = server.Store.OpenSession(account);
				context.Response.AppendHeader("Set-Cookie", "ss-id=" + session + "; path=/");
				account.Summary.Language = connect.Language;
				account.Summary.Device = connect.Device;
				account.Summary.LastLoginTicks = DateTime.UtcNow.Ticks;
				Events.Join(server, account);
				return new AuthenticateUserResponse { SessionId = session, UserName = account.Username };
			});
		}
	}
}
