/*
 * Spawns a character prefab as a preview at an anchor, builds the list of skins it can wear, and
 * applies the chosen skin as the index moves. CreateSkinPreview must run before SetSkinIndex,
 * NextSkin or PreviousSkin, because they read the list it builds. DestroySkinPreview removes the
 * preview and clears both the list and the index.
 */
using System.Collections.Generic;
using UnityEngine;

namespace WandWars
{
	public class SkinSelectionCharacter : MonoBehaviour
	{
		public Transform CharacterPosition;

		public PlayerController PlayerController { get; set; }
		private List<CharacterSkin> _skins;
		private bool _zeroIndexIsXmasSkin;

		/// <summary>
		/// When the Christmas skin leads the list, this returns false at every index; otherwise it
		/// is true only at index 0.
		/// </summary>
		public bool IsUsingDefaultSkin
		{
			get
			{
				if (_zeroIndexIsXmasSkin)
				{
					return false;
				}

				return CurrentSkinIndex == 0;
			}
		}


		public bool HasSkins => _skins != null && _skins.Count > 1;

		public CharacterSkin CurrentSkin => _skins[CurrentSkinIndex];
		public int CurrentSkinIndex { get; private set; }

		public void CreateSkinPreview(Character character)
		{
			_zeroIndexIsXmasSkin = false;
			var instantiated = Staple.Scene.InstantiateInScene(character.Prefab, CharacterPosition.transform.position, Quaternion.identity) as GameObject;
			PlayerController = instantiated.GetComponent<PlayerController>();
			PlayerController.transform.position = CharacterPosition.position;
			_skins = new List<CharacterSkin>();
			// The list order is: the optional Christmas skin, then a skin captured from the
			// freshly spawned controller, then the character's own skins. For example, two extra
			// skins at Christmas give [Christmas, captured, A, B]. CurrentSkinIndex is not reset
			// here.
			if (SingletonBehaviour<Game>.Instance.IsChristmas() && character.ChristmasSkin != null)
			{
				_zeroIndexIsXmasSkin = true;
				_skins.Add(character.ChristmasSkin);
			}
			_skins.Add(CharacterSkin.CreateSkinFromCurrentEntity(PlayerController));
			if (character.Skins != null)
			{
				_skins.AddRange(character.Skins);
			}
		}


		public void DestroySkinPreview()
		{
			if (PlayerController == null)
			{
				return;
			}
			Destroy(PlayerController.gameObject);
			PlayerController = null;
			_skins = null;
			CurrentSkinIndex = 0;
		}

		public void SetSkinIndex(int index)
		{
			CurrentSkinIndex = Mathf.Clamp(index, 0, _skins.Count - 1);
			CurrentSkin.Apply(PlayerController);
		}

		public void NextSkin()
		{
			Increment(1);
		}

		public void PreviousSkin()
		{
			Increment(-1);
		}

		private void Increment(int value)
		{
			// Mathf.Repeat wraps both ways: with four skins, stepping back from 0 gives Repeat(-1,
			// 4) = 3.
			CurrentSkinIndex = (int)Mathf.Repeat(CurrentSkinIndex + value, _skins.Count);
			CurrentSkin.Apply(PlayerController);
		}

		void Update()
		{
			if (CharacterPosition != null && PlayerController != null)
			{
				PlayerController.transform.position = CharacterPosition.position;
			}
		}
	}
}
