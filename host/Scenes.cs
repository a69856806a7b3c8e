// The scenes that the host registers with the engine stand-in: "Splash", "MainMenu" and "Game", and the
// prefabs that Resources.Load names.
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;

namespace HexWar.Host
{
	public static class Scenes
	{
		// The game's one audio mixer, an asset that both scenes' settings set
		public static AudioMixer audioMixer;

		public static void Register()
		{
			audioMixer = new AudioMixer { name = "AudioMixer" };
			SceneManager.Register("Splash", Splash);
			SceneManager.Register("MainMenu", MainMenuScene.Build);
			SceneManager.Register("Game", GameScene.Build);
			Prefabs.Register();
		}

		static void Splash()
		{
			SceneKit.Obj("Splash").AddComponent<SplashController>();
		}
	}
}
