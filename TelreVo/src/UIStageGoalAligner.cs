/*
 * Lays out and animates the goal panel's monster icons under one anchor. The Add methods parent
 * each icon to Anchor and hide it. Arrange moves Anchor under Parent and places the icons at their
 * start offsets. MoveIn then slides each minion in turn, followed by the mid-boss and the big
 * boss, activating each one and playing its animation on arrival, and finally sets IsDone. The
 * expected order is add, Arrange, MoveIn, with RotateToNormal used afterwards to untilt the
 * minions.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UIStageGoalAligner : MonoBehaviour
{
	/// <summary>
	/// Minion i uses position index i, and these two indices follow the minion slots in both
	/// position arrays.
	/// </summary>
	const int MidBossIndex = 6;
	const int BigBossIndex = 7;
	public Transform Anchor;
	public Transform Parent;

	public Vector3[] anchorStartPos;
	public Vector3[] anchorEndPos;

	List<Transform> minions = new List<Transform>();
	Transform midBoss, bigBoss;

	public bool IsDone { get; private set; }

	public void Add(Transform icon)
	{
		icon.parent = Anchor;
		minions.Add( icon );

		icon.gameObject.SetActive(false);
	}

	public void AddMidBoss(Transform icon)
	{
		icon.parent = Anchor;
		midBoss = icon;
		icon.gameObject.SetActive(false);
	}

	public void AddBigBoss(Transform icon)
	{
		icon.parent = Anchor;
		bigBoss = icon;

		icon.gameObject.SetActive(false);
	}

	/// <summary>
	/// Places all managed icons at the start position.
	/// </summary>
	public void Arrange()
	{
		Anchor.parent = Parent;
		// The anchor sits 19 units further along z than Parent.
		var initPos = Parent.position; initPos.z += 19f;

		Anchor.position = initPos;
		for (int i = 0; i < minions.Count; i++)
		{
			minions[i].localPosition = anchorStartPos[i];
			// Each minion's up axis points away from its start offset, toward the anchor centre,
			// until RotateToNormal eases it back to identity over 0.3 seconds.
			minions[i].localRotation = Quaternion.LookRotation( Vector3.forward, -anchorStartPos[i] );
		}

		if (midBoss != null) midBoss.localPosition = anchorStartPos[MidBossIndex];
		if (bigBoss != null) bigBoss.localPosition = anchorStartPos[BigBossIndex];
	}

	/// <summary>
	/// Triggers transition towards designated end points.
	/// </summary>
	public void MoveIn()
	{
		StartCoroutine(SequenceControl());
	}

	public void RotateToNormal()
	{
		for (int i = 0; i < minions.Count; i++)
		{
			StartCoroutine(TransformUtils.LocalRotateTo( minions[i], minions[i].localRotation, Quaternion.identity, 0.3f ));
		}
	}

	IEnumerator SequenceControl()
	{
		for (int i = 0; i < minions.Count; i++)
		{
			// Each move is awaited, so minions arrive one after another at 0.1 seconds each. Six
			// minions, a mid-boss and a big boss take about 0.6 + 0.2 + 0.5 + 0.5 + 1 = 2.8
			// seconds.
			yield return StartCoroutine( MonsterMovement( minions[i], anchorStartPos[i], anchorEndPos[i], 0.1f ) );
		}

		yield return new WaitForSeconds(0.2f);

		if( midBoss != null ) 
			yield return StartCoroutine( MonsterMovement( midBoss, anchorStartPos[MidBossIndex], anchorEndPos[MidBossIndex], 0.5f ) );

		yield return new WaitForSeconds(0.5f);

		if (bigBoss != null)
			yield return StartCoroutine( MonsterMovement( bigBoss, anchorStartPos[BigBossIndex], anchorEndPos[BigBossIndex], 1f ) );

		IsDone = true;
	}

	IEnumerator MonsterMovement( Transform monster, Vector3 startPos, Vector3 endPos, float duration )
	{
		monster.gameObject.SetActive(true);

		yield return StartCoroutine( TransformUtils.LocalMoveTo( monster, startPos, endPos, duration ) );
		// The default clip of the first Animation under the icon plays only after it reaches its
		// end point.
		monster.GetComponentInChildren<Animation>().Play();
	}

	void OnDrawGizmosSelected()
	{
		if (anchorStartPos == null || anchorEndPos == null) return;

		// Gizmos draw only pairs present in both arrays, as a yellow line from a green start cube
		// to a red end cube, offset from the anchor's world position.
		int count = Mathf.Min(anchorStartPos.Length, anchorEndPos.Length);
		var center = Anchor.position;
		var cubeSize = Vector3.one * 50;

		for (int i = 0; i < count; i++)
		{
			var start = center + anchorStartPos[i];
			var end = center + anchorEndPos[i];

			Gizmos.color = Color.yellow;
			Gizmos.DrawLine(start, end);
			Gizmos.color = Color.green;
			Gizmos.DrawCube(start, cubeSize);
			Gizmos.color = Color.red;
			Gizmos.DrawCube(end, cubeSize );
		}
	}
}
