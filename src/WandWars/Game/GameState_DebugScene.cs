/*
 * Debug game state that starts the level and lets the bracket keys cycle through the characters.
 * Each press kills the current player and spawns the next or previous character at the origin,
 * bound to the first input device. The loop never ends on its own, and NextState is set to the
 * lobby up front.
 */
using System.Collections;
using UnityEngine;
using InControl;
using Staple;

namespace WandWars
{
	public class DebugScene : GameState
	{
		PlayerController player;
		Character[] characters;
		
		public DebugScene(string sceneToLoad) : base(sceneToLoad)
		{

		}

		public override IEnumerator Run()
		{
			NextState = new GameLobby("GameLobby");
			PlayerInput.Enabled = true;
			
			characters = Game.GlobalResources.GetCharacters(true);
			
			int currentCharacterIndex = -1;
			
			yield return new WaitForSeconds(0.5f);
			
			Level.StartLevel();
			
			while(true)
			{
				if(UnityEngine.Input.GetKeyDown(KeyCode.RightBracket))
				{
					currentCharacterIndex++;
					
					SpawnCharacter(ref currentCharacterIndex);
				}
				else if(UnityEngine.Input.GetKeyDown(KeyCode.LeftBracket))
				{
					currentCharacterIndex--;
					
					SpawnCharacter(ref currentCharacterIndex);
				}
				
				yield return null;
			}
		}

		public override void Start()
		{
			GameRenderer.Instance.OnSceneChanged();
		}

		public override void End()
		{
		}
		
		private void SpawnCharacter(ref int index)
		{
			if(player != null)
				player.KillByLightning();
			
			// Mathf.Repeat wraps the index into range and the ref writes it back, so with 3
			// characters -1 becomes 2 and 3 becomes 0.
			index = (int)Mathf.Repeat(index, characters.Length);
			
			Character character = characters[index];
			
			GameObject go = Scene.InstantiateInScene(character.Prefab, Vector3.zero) as GameObject;
			
			player = go.GetComponent<PlayerController>();
			
			PlayerInput input = player.GetOrAddComponent<PlayerInput>();
			
			input.Setup(InputManager.Devices[0]);
		}
	}
}
