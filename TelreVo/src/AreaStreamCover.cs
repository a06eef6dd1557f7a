/*
 * Makes child sprites drift randomly around their starting positions until they are dispersed or
 * removed. Start runs one idle coroutine per child, and the shared stopIdle flag ends them all at
 * their next check. Disperse slides and fades each child out; Remove destroys everything at once.
 */
using UnityEngine;
using System.Collections;

public class AreaStreamCover : MonoBehaviour 
{
	public Sprite sprite;

	public Vector2 coverAreaSize;
	public Vector2 minSize, maxSize;
	public Vector2 padding;

	private bool stopIdle;

	void Start() 
	{
		StartIdle();
	}

	void StartIdle()
	{
		for (int i = 0; i < transform.childCount; ++i)
			StartCoroutine(Idle(transform.GetChild(i)));
	}

	IEnumerator Idle(Transform tr)
	{
		float time = 0;
		float duration = 5;
		Vector3 origin = tr.localPosition;
		Vector3 start = origin;
		// Int Random.Range excludes the maximum, so each offset is a whole number from -100 to 99,
		// always measured from origin.
		Vector3 target = new Vector3(Random.Range(-100, 100), Random.Range(-100, 100), 0) + origin;

		while (stopIdle == false)
		{
			tr.localPosition = Vector3.Lerp(start, target, time/duration);
			yield return new WaitForEndOfFrame();
			time += Time.deltaTime;
			if (time >= duration)
			{
				time = 0;
				// Each 5-second leg starts at the previous target, so the motion stays continuous.
				start = target;
				target = new Vector3(Random.Range(-100, 100), Random.Range(-100, 100), 0) + origin;
			}
		}
	}

	public void Disperse()
	{
		stopIdle = true;
		for (int i = 0; i < transform.childCount; ++i)
			StartCoroutine(DisperseEach(transform.GetChild(i)));
	}

	IEnumerator DisperseEach(Transform tr)
	{
		float duration = 2;
		Vector3 from = tr.localPosition;
		Vector3 to = from;
		// Only y changes: a child at y = -3 with coverAreaSize.y = 50 moves to -50, and any child
		// at y >= 0 moves to +50.
		to.y = to.y < 0 ? -coverAreaSize.y : coverAreaSize.y;

		StartCoroutine(FadeOff(tr.GetComponent<SpriteRenderer>(), duration));
		yield return StartCoroutine(TransformUtils.LocalMoveTo(tr, from, to, duration));

		Destroy(tr.gameObject);
		if (tr.childCount == 0)
			Destroy(gameObject);
	}

	IEnumerator FadeOff(SpriteRenderer sr, float duration)
	{
		float time = 0;
		Color start = sr.color;
		Color end = Color.clear;

		while( time < duration)
		{
			sr.color = Color.Lerp(start, end, time / duration);
			yield return new WaitForEndOfFrame();

			time += Time.deltaTime;
		}

		// The loop's last lerp uses a fraction below 1, so the end colour is set explicitly.
		sr.color = end;
	}

	public void Remove()
	{
		stopIdle = true;

		for (int i = transform.childCount-1; i >= 0; --i)
			Destroy(transform.GetChild(i).gameObject);

		Destroy(gameObject);
	}
}
