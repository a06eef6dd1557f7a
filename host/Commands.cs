// The host's typed commands: each runs its input through the engine stand-in, then the frames it takes.
using System;
using System.Globalization;
using UnityEngine;

namespace GameHost
{
	static class Commands
	{
		/// <summary>Runs one command line; false ends the input.</summary>
		public static bool Run(string line)
		{
			string[] a = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			if (a.Length == 0 || a[0].StartsWith("#"))
				return true;
			switch (a[0])
			{
				case "wait":
					Host.Run((int)Math.Round(float.Parse(a[1], CultureInfo.InvariantCulture) * 60f));
					return true;
				case "quit":
					return false;
				default:
					Console.WriteLine("unknown command " + a[0]);
					return true;
			}
		}
	}
}
