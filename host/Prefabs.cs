// The prefabs that the game's code loads with Resources.Load (Prefabs/UI, Cards, MapUnits, Dice, Particles).
using UnityEngine;

namespace HexWar.Host
{
	public static class Prefabs
	{
		public static void Register()
		{
		}
	}
}
