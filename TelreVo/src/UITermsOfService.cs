/*
 * Shows the terms text in the system language and waits for the player to accept. Start picks the
 * Japanese or English logo, title and documents, clones one text page per document, and sizes the
 * scroll view to fit the pages plus the button. Accepting stores a preference, destroys the screen
 * root and loads the tutorial stage. Scale changes from the autoscaler re-measure the pages and
 * resize the scroll view.
 */
using System.Collections.Generic;
using TelreVo;
using UnityEngine;

public class UITermsOfService : MonoBehaviour
{
	public TextMesh Tos;
	public GameObject Root;
	public UIEntity TosPanel;
	public UIScrollView ScrollView;
	public float Width;

	// Logo
	public GameObject LogoTextMini_en;
	public GameObject LogoTextMini_ja;
	public TextMesh LogoTOS;
	public string LogoTOS_en;
	public string LogoTOS_ja;

	// Doc
	public TextAsset[] TOS_en;
	public TextAsset[] TOS_ja;

	// Agree/disagree
	public UIButton BtnAgree;
	public TextMesh BtnAgreeLabel;

	// Prefab
	public TextMesh PageTemplate;
	/// <summary>
	/// Cloned pages in document order; OnScaleChanged re-measures them after Start has filled the
	/// list.
	/// </summary>
	List<TextMesh> Pages;

	public UIOrientationAutoScale Autoscaler;

	void Start()
	{
		// Initialize page
		float totalHeighAdjust = 0.0f;

		if(Application.systemLanguage == SystemLanguage.Japanese)
		{
			LogoTextMini_en.SetActive(false);
			LogoTextMini_ja.SetActive(true);
			LogoTOS.text = LogoTOS_ja;
			totalHeighAdjust = InitializePage(TOS_ja);
			// Japanese sets its own label text and a font size of 40 here; English keeps the label
			// as it is set on the prefab.
			BtnAgreeLabel.fontSize = 40;
			BtnAgreeLabel.text = "同意する";
		}
		else
		{
			LogoTextMini_en.SetActive(true);
			LogoTextMini_ja.SetActive(false);
			LogoTOS.text = LogoTOS_en;
			totalHeighAdjust = InitializePage(TOS_en);
		}
		
		// Ensure scroll view accounts for total content height of Logo + Terms + Button
		Vector2 newContentSize = Vector2.zero;
		// Content height is the pages' combined height plus the template's local y plus two button
		// heights; x stays 0.
		newContentSize.y = totalHeighAdjust + PageTemplate.transform.localPosition.y + 2.0f * BtnAgree.collider2D.bounds.size.y;
		ScrollView.ContentSize = newContentSize;

		GuiManager.Instance.RefreshCache();
		InputManager.Instance.Enabled = true;
		BtnAgree.evClick += this.HandleAgree;

		Autoscaler.OnScaleChanged += this.OnScaleChanged;
	}

	/// <summary>
	/// Each clone sits below the template by the height of the pages before it, so with pages 300
	/// and 200 high the third starts 500 units down. Returns the summed height, which is 0 for an
	/// empty array.
	/// </summary>
	float InitializePage(TextAsset[] sources)
	{
		float totalHeight = 0.0f;
		Pages = new List<TextMesh>();
		
		for(int i = 0; i < sources.Length; ++i)
		{
			GameObject newPage = GameObject.Instantiate(PageTemplate.gameObject, PageTemplate.transform.position - Vector3.up * totalHeight, Quaternion.identity) as GameObject;
			newPage.SetActive(true);
			newPage.transform.parent = PageTemplate.transform.parent;
			
			TextMesh textMesh = newPage.GetComponent<TextMesh>();
			// Wraps the document to Width before measuring, so the rendered bounds reflect the
			// wrapped height.
			textMesh.text = StringUtils.StringWrap(textMesh, sources[i].text, Width, false, true);
			totalHeight += textMesh.renderer.bounds.size.y;
			
			Pages.Add(textMesh);			
		}
		
		return totalHeight;
	}
	
	void HandleDisagree(UIButton src)
	{
		src.evClick -= HandleDisagree;
		GameStateManager.Instance.Reboot();
	}
	
	void HandleAgree(UIButton src)
	{
		// Unsubscribing first keeps a second click from running the accept path again.
		src.evClick -= HandleAgree;
		PlayerPreference.Set(PlayerPreference.ePreferences.viewedTermsOfService, string.Empty);

		GameObject.DestroyObject(Root);
		LoadTutorialStage();
	}

	void OnScaleChanged()
	{
		float totalHeight = 0.0f;
		// Uses the pages' current renderer bounds, which the autoscaler has changed, instead of
		// the heights measured in Start.
		Pages.ForEach(m => {
			totalHeight += m.renderer.bounds.size.y;
		});

		Vector2 newContentSize = Vector2.zero;
		newContentSize.y = totalHeight + PageTemplate.transform.localPosition.y + 2.0f * BtnAgree.collider2D.bounds.size.y;
		ScrollView.ContentSize = newContentSize;
	}

	void OnDestroy()
	{
		BtnAgree.evClick -= HandleAgree;
		Autoscaler.OnScaleChanged -= this.OnScaleChanged;
	}

	void LoadTutorialStage()
	{
		GameStateManager.Instance.LoadStageTutorial(true);
	}
}
