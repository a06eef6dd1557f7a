/*
 * Drives a loading bar by scaling its width from the full width captured in Start. It sets
 * percentage, label and step-count texts and shows a random face sprite. StartDotAnimation runs a
 * coroutine that appends zero to three dots to the last label text.
 */
using System.Collections;
using UnityEngine;

public class LoadingProgressBar : MonoBehaviour
{
	public ex3DSprite progressBar;
	public UITextMeshShadow progressText;
	public UITextMeshShadow progressLabel;
	public UITextMeshShadow progressIndex;
	public SpriteRenderer face;
	public Sprite[] faces;

	private float fullWidth;
	private string progressLabelText;
	private int dotAnimationCounter;

	private void Start()
	{
		// The authored width is taken as 100%. Calls that set progress before Start runs scale
		// against 0.
		fullWidth = progressBar.width;
		progressBar.width = 0;
		progressText.SetText("0.0%");
		SetFace();
	}

	private void OnDestroy()
	{
		this.progressLabelText = null;
		this.StopCoroutine("DotAnimation");
	}

	public void StartDotAnimation()
	{
		dotAnimationCounter = 0;
		this.StartCoroutine(DotAnimation());
	}

	public void SetTotalProgressionValue(float value)
	{
		// Value is a percentage. For example, with a full width of 400, a value of 25 gives 100.
		progressBar.width = fullWidth * value / 100;
	}

	public void SetProgessionText(string text, float percentUnit)
	{
		progressLabelText = text;
		progressLabel.SetText(text + GetDots());
		// For example, 12.345 shows as "12.3%".
		progressText.SetText(string.Format("{0:0.0}%", percentUnit));
	}

	public void SetLoaderIndex(int current, int max)
	{
		progressIndex.SetText(string.Format("({0}/{1})", current, max));
	}

	private void SetFace()
	{
		var rand = UnityEngine.Random.Range(0, faces.Length);
		face.sprite = faces[rand];
	}

	private IEnumerator DotAnimation()
	{
		while (true) {
			// The counter cycles 1, 2, 3, 0, so the dots grow and reset every 0.2 seconds.
			dotAnimationCounter = (++this.dotAnimationCounter) % 4;
			progressLabel.SetText(progressLabelText + GetDots());
			yield return new WaitForSeconds(0.2f);
		}
	}

	private string GetDots()
	{
		var dots = string.Empty;
		
		for (int i = 0; i < dotAnimationCounter; i++) {
			dots += ".";
		}
		
		return dots;
	}
}
