// Stands in for the billing plug-in's listener object: the store's answers reach the game on a later frame, as the platform's do.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Billing
{
	public class BillingListener : MonoBehaviour
	{
		private static BillingListener instance;
		private readonly Queue<Action> answers = new Queue<Action>();

		/// <summary>
		/// Hands an answer of the store to the game on the next frame.
		/// </summary>
		public static void Post(Action answer)
		{
			if (instance == null)
			{
				instance = new GameObject("BillingListener").AddComponent<BillingListener>();
				DontDestroyOnLoad(instance.gameObject);
			}
			instance.answers.Enqueue(answer);
		}

		void Update()
		{
			while (answers.Count > 0)
			{
				answers.Dequeue()();
			}
		}
	}
}
