/*
 * Turns a sprite into a scratch-off surface. A white alpha mask is applied through an alpha-mask
 * shader, and dragging erases soft ellipses from it. Start swaps in the shader, and Update creates
 * the mask once the sprite mesh has vertices. OnDrag maps the pointer onto the mask, erases there,
 * and raises OnFirstScratch on the first drag after Start. GetPercentageDone and IsRevealed report
 * how much of the mask has been cleared.
 */
using UnityEngine;

[RequireComponent(typeof(BoxCollider2D), typeof(ex3DSprite))]
public class UIScratchableExSprite : UIEntity {

	public delegate void FirstScratchHandler();

	public event FirstScratchHandler OnFirstScratch;

	private static Shader shader;

	public float brushSize = 50;
	public Vector2 alphaMaskTexSize = new Vector2(128, 128);
	public AnimationCurve fadeOff;
	[Range(0f, 1f)]
	public float percentToDone = 0.7f;

	bool isInitialized = false;
	ex3DSprite sprite;
	Texture2D alphaTex;
	float radiusX;
	float radiusY;

	bool isFirstDragged = false;

	public override void Start ()
	{
		base.Start ();

		if (shader == null) {
			shader = Shader.Find("ex2D/Alpha Blended with Alpha Mask");
		}
		
		sprite = GetComponent<ex3DSprite> ();
		if (sprite.shader != shader) {
			sprite.shader = shader;
		}

		isFirstDragged = false;
	}

	void Initialize()
	{
		isInitialized = true;
		alphaTex = new Texture2D ((int)alphaMaskTexSize.x, (int)alphaMaskTexSize.y, TextureFormat.Alpha8, false);
		SetTexToWhite (alphaTex);
		SetBrushSize (brushSize);

		sprite.material.SetTexture ("_AlphaTex", alphaTex);
		sprite.mesh.uv2 = CalculateUv2 ();
	}

	void SetTexToWhite(Texture2D tex)
	{
		for (int y = 0; y < tex.height; y++) {
			for (int x = 0; x < tex.width; x++) {
				tex.SetPixel (x, y, Color.white);
			}
		}
		tex.Apply ();
	}

	/// <summary>
	/// Maps each local vertex to 0..1 across the sprite's width and height so the mask spans the
	/// whole sprite.
	/// </summary>
	Vector2[] CalculateUv2()
	{
		var dir = sprite.GetLocalVertices ();
		var uv = new Vector2[sprite.vertexCount];
		
		for (int i = 0; i < sprite.vertexCount; i++) {
			uv[i] = new Vector2(
				dir[i].x/sprite.width + 0.5f,
				dir[i].y/sprite.height + 0.5f
				);
		}
		return uv;
	}

	public void Update ()
	{
		if (!isInitialized) {
			if (sprite.mesh.vertexCount > 0) {
				Initialize();
			}
			return;
		}
	}

	public override bool OnDrag (Vector2 pos, Vector2 delta)
	{
		var mPos = GuiManager.Instance.cameras[0].ScreenToWorldPoint(pos);
		var lPos = transform.InverseTransformPoint(mPos);

		// Uses the same normalization as uv2, so the touch lands on the matching mask pixel.
		var uV = lPos.x / sprite.width + 0.5f;
		var uU = lPos.y / sprite.height + 0.5f;

		Erase (uV, uU);

		if (delta.sqrMagnitude > 0) {
			AudioUtils.FireCustomEvent ("ScratchHint");
		}

		if (!isFirstDragged) {
			isFirstDragged = true;
			if (OnFirstScratch != null) {
				OnFirstScratch();
			}
		}

		return base.OnDrag (pos, delta);
	}

	void Erase(float unitX, float unitY)
	{
		// A pixel is hit when its elliptical distance dSqr is at most 1. Its alpha is multiplied
		// by fadeOff at that distance, so repeated strokes keep lowering it. Every call scans the
		// whole mask.
		float rSqrX = Mathf.Pow (radiusX, 2);
		float rSqrY = Mathf.Pow (radiusY, 2);
		float pX = unitX * alphaTex.width;
		float pY = unitY * alphaTex.height;
		Color c = Color.clear;

		for (int y=0; y<alphaTex.height; y++)
		{
			for (int x=0; x<alphaTex.width; x++)
			{
				float dSqr = Mathf.Pow (x - pX, 2)/rSqrX + Mathf.Pow(y - pY, 2)/rSqrY;
				if(dSqr > 1) continue; //out off range
				
				c = alphaTex.GetPixel(x,y);
				c.a *= fadeOff.Evaluate(dSqr);
				alphaTex.SetPixel(x,y,c);
			}
		}
		alphaTex.Apply();
	}

	public void SetBrushSize(float size)
	{
		brushSize = size;
		// Gives the radius in mask pixels: a 128-pixel mask over a 256-wide sprite with brush 50
		// gives 128/256 × 50 / 2 = 12.5. It reads alphaTex, so it works only after Initialize.
		radiusX = alphaTex.width / sprite.width * brushSize / 2;
		radiusY = alphaTex.height / sprite.height * brushSize / 2;
	}

	public float GetPercentageDone()
	{
		if (alphaTex == null) return 0;

		int total = alphaTex.width * alphaTex.height;
		int nPixels = 0;
		for (int y=0; y<alphaTex.height; y++)
		{
			for (int x=0; x<alphaTex.width; x++)
			{
				// Pixels below 0.2 alpha count as scratched; before the mask exists, the method
				// returns 0.
				if(alphaTex.GetPixel(x,y).a < 0.2f) nPixels++;
			}
		}
		
		return (float)nPixels/(float)total;
	}

	public bool IsRevealed()
	{
		return GetPercentageDone () >= percentToDone;
	}
}
