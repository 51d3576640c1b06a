/*
 * Plays its AudioSource on request and, on LoadLobby, starts the lobby state once the save data
 * has loaded.
 */
using System.Collections;
using UnityEngine;

namespace WandWars
{
	public class SplashScreen : MonoBehaviour
	{
		public void LoadLobby()
		{
			StartCoroutine( LoadLobbyAsync() );
		}

		public void StartSound()
		{
			GetComponent<AudioSource>().Play();
		}

		IEnumerator LoadLobbyAsync()
		{
			// Waits one frame at a time until the save is loaded.
			while( !Game.IsSaveLoaded )
				yield return null;

			Game.GameStateMachine.Start( new GameLobby( Game.Instance.GameLobbySceneName ) );
		}
	}
}
