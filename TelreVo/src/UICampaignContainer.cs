/*
 * Loads a campaign banner image from the data server and shows it as the first entry of a vertical
 * list. LoadBanner passes the current game language to LoadPanel, which queues a request. The
 * response callback hides the loading dots and hands the image bytes to AssignBanner, which builds
 * the texture and sizes the entry. Animate cycles the dots while LoadText is active, and it stops
 * once AssignBanner hides LoadText. SetViewRect stacks the entries downward from the top of the
 * view.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using LumenWorks.Framework.IO.Csv;
using System.Collections.Generic;
using TelreVo;
using TelreVo.Net;
using TelreVo.Game;
using TelreVo.Game.Shared;
using TelreVo.Game.ServiceModel.Dtos;
public class UICampaignContainer : UIBoxCommon {
	
	const float loadPadding = 5.0f;
	public UITextMeshShadow LoadText;
	public UITextMeshShadow LoadingDots; 
    static ErrorCallback errorCallback;

	public override void Init()
	{
		base.Init();
	}

	public override void Start()
	{
            base.Start();
			UIScrollView scrollView = this.GetComponent<UIScrollView>();
		scrollView.vScroll = false;
		scrollView.canScroll = false;
		if(scrollView != null )
			scrollView.RefreshView(false);
            
    
	}

	public void AssignBanner(Response req){

		LoadText.gameObject.SetActive(false);

		UICampaignBanner bannerUI = Insert(0).GetComponent<UICampaignBanner>();

		// The 1x1 size is only a starting point, because LoadImage replaces the texture's size
		// with that of the decoded image.
		Texture2D tex = new Texture2D (1, 1, TextureFormat.ARGB32, false);
		tex.LoadImage((byte[])req.Object);
		bannerUI.sprBanner.textureInfo = exTextureInfo.Create(tex);

		Vector2 imageSize = new Vector2(tex.width, tex.height);
		// With a custom size the image keeps its aspect ratio at the sprite's width: an 800x400
		// image in a 400-wide sprite gives multiplier 0.5, so the size is 400x200.
		if(bannerUI.sprBanner.customSize){
			float targetWidth = bannerUI.sprBanner.width;
			float multiplier = targetWidth/imageSize.x;
			imageSize *= multiplier;
			bannerUI.sprBanner.height = imageSize.y;
		}
		bannerUI.GetComponent<BoxCollider2D>().size = imageSize;
		// The offset moves the collider down by half its height, so it spans from the entity's
		// origin down to the bottom of the image.
		bannerUI.GetComponent<BoxCollider2D>().center = new Vector2(0, -imageSize.y/2);

		//Refresh Scrollview Settings
			UIScrollView scrollView = this.GetComponent<UIScrollView>();

		if(scrollView != null )
			scrollView.RefreshView(false);
	}

    /// <summary>
    /// For a url "b.png" this returns "Campaign/{language name}/b.png", where the language name
    /// comes from the enum's ToString.
    /// </summary>
    private string GetCampaignUrl(eLanguages language, string url) {
        return String.Format("Campaign/{0}/{1}", language.ToString(), url);
    }
    public void LoadPanel(eLanguages eLanguages, string imageUri){
    Connection.Instance.DataServer.QueueDataRequest(GetCampaignUrl(eLanguages, imageUri), new object(), new ResponseCallback(delegate(Response response) {
      // Unity's overloaded equality makes a destroyed component compare equal to null, so a
      // response that arrives after the container is gone is dropped.
      if (this == null || gameObject == null) return;

      LoadingDots.gameObject.SetActive(false);

      AssignBanner(response);

    }), delegate(ErrorResponse response) {
      return true;
    });
	}
	public IEnumerator Animate () {
		LoadingDots.gameObject.transform.position = new Vector3(LoadText.gameObject.renderer.bounds.size.x/2 + loadPadding, LoadingDots.gameObject.transform.position.y, LoadingDots.gameObject.transform.position.z);
		string loadString = string.Empty;
		// The dots show ".", "..", "..." and then an empty string, changing every half second.
		while (LoadText.gameObject.activeSelf) {
			loadString += ".";
			if(loadString.Length > 3) loadString = string.Empty;

			LoadingDots.SetText(loadString);
			yield return new WaitForSeconds (0.5f);
		}
		LoadingDots.gameObject.SetActive (false);
	}

	public void LoadBanner(string imageUri){
		LoadPanel(GameData.Instance.currentLanguage, imageUri);
	}

	public override void SetViewRect( Vector2 cur_pos, Rect view_rect, bool force = true )
	{
		Vector2 size = new Vector2();
		// Each entity is placed at the running offset, which then drops by that entity's height.
		// For example, yMax 100 and cur_pos.y 20 put the first entity at 120, and a 50-high entity
		// puts the next one at 70.
		float yoffset = view_rect.yMax + cur_pos.y;
		// Iterate list_box_common.
		this.ForEach( delegate( UIEntity entity )
		{
			// Set entity pos y, not x any more.
			entity.SetPosY( yoffset ); 
			// Get bounds with update
			size = entity.GetSize( true );
			yoffset -= size.y;
		} 
		);
		// Call UIBoxCommon.SetViewRect
		base.SetViewRect( cur_pos, view_rect, false );
	}
}
