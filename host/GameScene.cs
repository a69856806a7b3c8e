// stub
using UnityEngine;
namespace HexWar.Host { public static class GameScene { public static void Build() { } } }
