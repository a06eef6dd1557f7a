/*
 * Spins a list of transforms evenly around a character in a circle of radius 90, turning 1.2
 * revolutions per second. The caller fills nodes and calls Tick each frame with the elapsed time.
 * Each node is placed at the shared angle plus its share of 360 degrees, at the depth of the
 * character's face.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TelreVo
{
	public class MultiJetAnimator
	{
		private float angularStep;
		
		public List<Transform> nodes {get; set;}
		float revPerSec;
		float angle;
		float distance;
		
		StageCharacter pivot;
		
		public MultiJetAnimator (StageCharacter pivot)
		{
			this.angularStep = 0f;
			this.nodes = new List<Transform>();
			this.revPerSec = 1.2f;
			this.angle = 0f;
			this.distance = 90f;
			this.pivot = pivot;
		}

		public void Tick(float dt)
		{
			if (nodes.Count == 0)
				return;

			// Spacing is recomputed on every tick, so nodes that are added or removed stay evenly
			// spread; with four nodes it is 90 degrees.
			angularStep = 360f / nodes.Count;
			
			// At 1.2 revolutions per second, a 0.5 second tick adds 216 degrees; the modulo keeps
			// the angle below 360.
			angle += 360f * revPerSec * dt;
			angle %= 360f;

			for (int i = 0; i < nodes.Count; ++i) {
				
				float nodeAngle = angle + i*angularStep;
				nodeAngle %= 360f;
				
				// Rotates the up vector about the view axis: at 0 degrees the node sits straight
				// up from the pivot, and at 90 degrees it sits toward -x.
				var NormVec = Quaternion.AngleAxis(nodeAngle, Vector3.forward) * Vector3.up;
				
				var newPos = pivot.Position + NormVec * distance;
				newPos.z = pivot.face.transform.position.z;
				
				nodes[i].position = newPos;
			}
		}
	}
}
