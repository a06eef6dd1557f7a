using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Facebook;
using Facebook.MiniJSON;
using TelreVo;

public class UIFriendInviteResult_Item : UIEntity
{
	public UITextMeshShadow fbname;
	public SpriteRenderer profilePicture;

	public exSpriteBase bg;

	public Transform loadingIcon;

	public UIFriendInviteResult_Panel Panel { get; set; }
	public string FriendId { get; private set; }
	public string FriendName { get; private set; }
	public string FriendPortraitUrl { get; private set; }

	private Coroutine loadingAnim;

	public void Initialize(UIFriendInviteResult_Panel panel)
	{
		this.Panel = panel;
	}

	public void Remove()
	{
		Panel.Remove(this);
		Panel.Refresh();
	}

	/// <summary>
	/// Name and picture are hidden while the spinner shows, and shown again when it stops.
	/// </summary>
	private void ShowLoadingIcon(bool show)
	{
		// The item may be destroyed before a request callback calls this.
		if (this == null)
		{
			return;
		}

		fbname.SetActive(!show);
		profilePicture.gameObject.SetActive(!show);

		loadingIcon.gameObject.SetActive(show);
		if (show)
		{
			loadingAnim = StartCoroutine(RotateLoadingIcon());
		}
		else if (loadingAnim != null)
		{
			StopCoroutine(loadingAnim);
		}
	}

	private IEnumerator RotateLoadingIcon()
	{
		while(true)
		{
			// Spins at 1000 degrees per second, independent of frame rate.
			loadingIcon.rotation *= Quaternion.Euler(0, 0, 1000 * Time.deltaTime);
			yield return new WaitForEndOfFrame();
		}
	}

	/// <summary>
	/// Starts two independent Graph API requests; whichever finishes second hides the spinner,
	/// seeing the other's field already filled.
	/// </summary>
	public void GetInfo(string friendId)
	{
		this.FriendId = friendId;
		this.FriendName = string.Empty;
		this.FriendPortraitUrl = string.Empty;

		ShowLoadingIcon(true);

		// Getting friend name
		FB.API("/" + FriendId, HttpMethod.GET, delegate (FBResult result) {
			if (result != null)
			{
				var dict = Json.Deserialize(result.Text) as Dictionary<string, object>;
				object Result = 0;
				// if error happens in getting name callback, the name is skipped
				bool hasError = dict.TryGetValue("error", out Result) && !string.IsNullOrEmpty((string)Result);
				if (!hasError && dict.TryGetValue("name", out Result))
				{
					FriendName = ((string)Result);
					// Checks that the item still exists, because the callback can arrive after it
					// was destroyed.
					if (this != null && fbname != null)
					{
						fbname.SetText(FriendName);
					}
				}

				// If portrait url has been filled and name is filled, then making name visible
				if (!string.IsNullOrEmpty(FriendPortraitUrl))
				{
					ShowLoadingIcon(false);
				}
			}
		});

		// Getting portraiture 
		FB.API(Social.GetPictureURL(FriendId), HttpMethod.GET, delegate (FBResult result) {
			if (result != null)
			{
				// if error happens in getting picture callback, the picture is skipped
				if (result.Error == null)
				{
					FriendPortraitUrl = Social.DeserializePictureURLString(result.Text);

					LoadPicture(FriendPortraitUrl);
				}

				// If name has been filled and portrait url has been filled, then making portrait visible
				if (!string.IsNullOrEmpty(FriendName))
				{
					ShowLoadingIcon(false);
				}
			}
		});
	}

	private void LoadPicture(string portraitUrl)
	{
		// The item or its renderer may be destroyed before the picture request returns.
		if (this == null || profilePicture == null)
		{
			return;
		}

		StartCoroutine(Social.LoadPictureEnumerator(portraitUrl, portraitUrl, delegate (Texture texture)
		{
			// A property block sets the texture on this renderer only and leaves the shared
			// material unchanged.
			MaterialPropertyBlock properties = new MaterialPropertyBlock();
			profilePicture.GetPropertyBlock(properties);
			properties.AddTexture("_MainTex", texture);
			profilePicture.SetPropertyBlock(properties);
		}));
	}
}
