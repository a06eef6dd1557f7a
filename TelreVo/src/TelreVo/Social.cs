using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TelreVo.Net;
using TelreVo.Game.ServiceModel.Dtos;

namespace TelreVo
{
	/// <summary>
	/// The player's Facebook side: login and the link to the game account, the friend list,
	/// invites, shares and profile pictures (kept in a cache by picture id).
	/// </summary>
	public class Social
	{
		public delegate void GetFriendsDelegate(List<FacebookApiDto.Friend> friends);
		public delegate void PictureLoadedDelegate(string facebookId, SpriteRenderer renderer, Texture texture);

		private const string Permissions = "public_profile,user_friends";

		/// <summary>
		/// Where profile pictures are read from; a run may point it elsewhere.
		/// </summary>
		public static string GraphUrl = "https://graph.facebook.com/";

		private static Social instance;
		private static Dictionary<string, Texture> pictureCache = new Dictionary<string, Texture>();

		public static Social Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new Social();
				}
				return instance;
			}
		}

		public string Username { get; private set; }
		public string UserId { get; private set; }

		/// <summary>
		/// Starts the SDK; a Facebook session kept from before makes its user known again.
		/// </summary>
		public void Initialize()
		{
			FB.Init(() =>
			{
				if (FB.IsLoggedIn)
				{
					ReadUser(null);
				}
			});
		}

		/// <summary>
		/// Logs in to Facebook, reads the user's id and name and links them to the game account;
		/// the callback says whether all of it succeeded.
		/// </summary>
		public void Login(Action<bool> callback)
		{
			FB.Login(Permissions, result =>
			{
				if (!FB.IsLoggedIn || !string.IsNullOrEmpty(result.Error))
				{
					Answer(callback, false);
					return;
				}
				ReadUser(read =>
				{
					if (!read)
					{
						Answer(callback, false);
						return;
					}
					Connection.Instance.Server.LinkFacebook(UserId, Username, Connection.Instance.Password, response =>
					{
						Player.Instance.UserState.OnSocialLogin();
						Friends.UpdateFacebookFriends();
						Answer(callback, true);
					}, error =>
					{
						Answer(callback, false);
						return true;
					});
				});
			});
		}

		/// <summary>
		/// Reads the logged-in user's id and first name from Facebook.
		/// </summary>
		private void ReadUser(Action<bool> callback)
		{
			FB.API("/me?fields=id,first_name", Facebook.HttpMethod.GET, me =>
			{
				if (!string.IsNullOrEmpty(me.Error))
				{
					Answer(callback, false);
					return;
				}
				FacebookApiDto.MeResponse meResponse = JSONWrapper.Deserialize<FacebookApiDto.MeResponse>(me.Text);
				UserId = meResponse.id;
				Username = meResponse.first_name;
				Answer(callback, true);
			});
		}

		public void Logout()
		{
			FB.Logout();
			UserId = null;
			Username = null;
		}

		/// <summary>
		/// After the game login: the Facebook user, when one is logged in, is the player's.
		/// </summary>
		public void OnPlayerLogin()
		{
			if (!FB.IsLoggedIn)
			{
				return;
			}
			PlayerSummaryDto summary = Player.Instance.UserState.Summary;
			if (summary != null && !string.IsNullOrEmpty(summary.FacebookId))
			{
				UserId = summary.FacebookId;
				Username = summary.Name;
			}
			LoadUserProfilePicture();
		}

		/// <summary>
		/// The friends who have the game; the callback gets null when Facebook answers an error.
		/// </summary>
		public void GetAllFriends(GetFriendsDelegate callback)
		{
			FB.API("/me/friends?fields=id,name,picture,installed", Facebook.HttpMethod.GET, result =>
			{
				if (!string.IsNullOrEmpty(result.Error))
				{
					callback(null);
					return;
				}
				FacebookApiDto.GetFriendResponse response = JSONWrapper.Deserialize<FacebookApiDto.GetFriendResponse>(result.Text);
				callback(response != null ? response.data : null);
			});
		}

		public void PreInviteFriends()
		{
			GuiManager.Instance.OpenUIPanel(eGUI_Id.GUI_FRIEND_INVITE, eGUI_Control.GUI_NORMAL, null);
		}

		/// <summary>
		/// Sends a Facebook app request and registers the invited friends with the server. The
		/// callback gets (null, null) when nothing was sent, else the invited friends and those the
		/// server did not take.
		/// </summary>
		public void InviteFriends(List<string> excludeIds, int coinsPerInvite, int elixirsPerInvite, Action<List<string>, List<string>> callback)
		{
			if (!FB.IsLoggedIn)
			{
				callback(null, null);
				return;
			}
			Localization loc = GameData.Instance.Localization;
			string data = coinsPerInvite + ";" + elixirsPerInvite;
			FB.AppRequest(loc.Get(Game.Shared.eLocalizationId.Common_LetsPlayTogether), null, excludeIds.ToArray(), data,
				loc.Get(Game.Shared.eLocalizationId.Common_Message1), result =>
			{
				if (!string.IsNullOrEmpty(result.Error))
				{
					callback(null, null);
					return;
				}
				Dictionary<string, object> answer = Facebook.MiniJSON.Json.Deserialize(result.Text) as Dictionary<string, object>;
				List<object> to = answer != null && answer.ContainsKey("to") ? answer["to"] as List<object> : null;
				if (to == null || to.Count == 0)
				{
					callback(null, null);
					return;
				}
				List<string> invited = to.ConvertAll(id => id.ToString());
				Connection.Instance.Server.AddFriendsInvited(answer["request"].ToString(), invited, response =>
				{
					AddFriendsInvitedResponseDto dto = response.Object as AddFriendsInvitedResponseDto;
					if (dto != null && dto.playerResponseDto != null)
					{
						Player.Instance.InitializeFromServerLocal(dto.playerResponseDto);
					}
					List<string> accepted = dto != null && dto.FriendsInvited != null ? dto.FriendsInvited : new List<string>();
					callback(invited, invited.FindAll(id => !accepted.Contains(id)));
				}, error =>
				{
					callback(invited, invited);
					return true;
				});
			});
		}

		public void LoadUserProfilePicture()
		{
			PlayerSummaryDto summary = Player.Instance.UserState.Summary;
			if (summary == null || string.IsNullOrEmpty(summary.FacebookId) || pictureCache.ContainsKey(summary.FacebookId))
			{
				return;
			}
			string id = summary.FacebookId;
			JobManager.CreateAndStart(LoadPictureEnumerator(GetPictureFileURL(id, 256, 256), id, null));
		}

		/// <summary>
		/// Shows the Facebook picture of facebookId on renderer; onFail runs when there is none.
		/// </summary>
		public static void LoadFacebookProfilePicture(string facebookId, SpriteRenderer renderer, int width = 256, int height = 256,
			PictureLoadedDelegate onSuccess = null, PictureLoadedDelegate onFail = null)
		{
			if (string.IsNullOrEmpty(facebookId))
			{
				if (onFail != null)
				{
					onFail(facebookId, renderer, null);
				}
				return;
			}
			JobManager.CreateAndStart(LoadPictureEnumerator(GetPictureFileURL(facebookId, width, height), facebookId, texture =>
			{
				if (texture == null)
				{
					if (onFail != null)
					{
						onFail(facebookId, renderer, null);
					}
					return;
				}
				SetPicture(renderer, texture);
				if (onSuccess != null)
				{
					onSuccess(facebookId, renderer, texture);
				}
			}));
		}

		/// <summary>
		/// Shows defaultTexture at once, then the cached picture, loading it on owner when it isn't
		/// cached yet.
		/// </summary>
		public static void LoadCachedFacebookProfilePicture(MonoBehaviour owner, string pictureId, SpriteRenderer renderer, Texture defaultTexture,
			int width = 256, int height = 256, PictureLoadedDelegate onSuccess = null, PictureLoadedDelegate onFail = null)
		{
			if (defaultTexture != null)
			{
				SetPicture(renderer, defaultTexture);
			}
			if (string.IsNullOrEmpty(pictureId))
			{
				if (onFail != null)
				{
					onFail(pictureId, renderer, null);
				}
				return;
			}
			Texture cached;
			if (pictureCache.TryGetValue(pictureId, out cached))
			{
				SetPicture(renderer, cached);
				if (onSuccess != null)
				{
					onSuccess(pictureId, renderer, cached);
				}
				return;
			}
			owner.StartCoroutine(LoadPictureEnumerator(GetPictureFileURL(pictureId, width, height), pictureId, texture =>
			{
				if (texture == null)
				{
					if (onFail != null)
					{
						onFail(pictureId, renderer, null);
					}
					return;
				}
				SetPicture(renderer, texture);
				if (onSuccess != null)
				{
					onSuccess(pictureId, renderer, texture);
				}
			}));
		}

		/// <summary>
		/// Downloads the picture at url into the cache under cacheKey; the callback gets null when
		/// the download fails.
		/// </summary>
		public static IEnumerator LoadPictureEnumerator(string url, string cacheKey, Action<Texture> callback)
		{
			WWW www = new WWW(url);
			yield return www;

			Texture2D texture = null;
			if (string.IsNullOrEmpty(www.error))
			{
				texture = new Texture2D(1, 1, TextureFormat.RGBA32, false);
				if (texture.LoadImage(www.bytes))
				{
					if (!string.IsNullOrEmpty(cacheKey))
					{
						pictureCache[cacheKey] = texture;
					}
				}
				else
				{
					texture = null;
				}
			}
			if (callback != null)
			{
				callback(texture);
			}
		}

		/// <summary>
		/// The Graph API query whose answer (see DeserializePictureURLString) holds the picture url.
		/// </summary>
		public static string GetPictureURL(string facebookId)
		{
			return "/" + facebookId + "/picture?type=square&redirect=false";
		}

		public static string DeserializePictureURLString(string response)
		{
			FacebookApiDto.FriendPicture picture = JSONWrapper.Deserialize<FacebookApiDto.FriendPicture>(response);
			return picture != null && picture.data != null ? picture.data.url : null;
		}

		/// <summary>
		/// A button handler that posts the link to the player's Facebook feed, logging in first when
		/// needed; onShared runs once the post is made.
		/// </summary>
		public static UIButton.ButtonEventHandler CreateShareHandler(string link, string linkName, string caption, string description,
			string pictureUrl, Action onShared)
		{
			return src =>
			{
				Action share = () => FB.Feed(link, linkName, caption, description, pictureUrl, result =>
				{
					if (string.IsNullOrEmpty(result.Error) && onShared != null)
					{
						onShared();
					}
				});
				if (FB.IsLoggedIn)
				{
					share();
				}
				else
				{
					Instance.Login(loggedIn =>
					{
						if (loggedIn)
						{
							share();
						}
					});
				}
			};
		}

		private static string GetPictureFileURL(string facebookId, int width, int height)
		{
			return GraphUrl + facebookId + "/picture?width=" + width + "&height=" + height;
		}

		private static void SetPicture(SpriteRenderer renderer, Texture texture)
		{
			if (renderer == null)
			{
				return;
			}
			MaterialPropertyBlock properties = new MaterialPropertyBlock();
			renderer.GetPropertyBlock(properties);
			properties.AddTexture("_MainTex", texture);
			renderer.SetPropertyBlock(properties);
		}

		private static void Answer(Action<bool> callback, bool result)
		{
			if (callback != null)
			{
				callback(result);
			}
		}
	}
}
