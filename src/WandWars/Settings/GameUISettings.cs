/*
 * Saved UI choices: per-slot character configs for normal play, campaign and trials, team picks,
 * the tutorial flag and item loadouts. InitializeDefaults fills whatever a save lacks with
 * defaults and grows each config's skin index array to the current character count. That way,
 * saves made with fewer characters still index every character. It reads Game.GlobalResources, so
 * that asset must already be loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using FullSerializer;
using Staple;

namespace WandWars
{
	[Serializable]
	[fsObject]
	public class GameUISettings : SaveFile<GameUISettings>
	{
		public CharacterSelectionConfig[] CharacterSelectionConfig;

		[fsProperty]
		public CharacterSelectionConfig CampaignSelectionConfig;

		/// <summary>
		/// OptionalField allows older saves to omit this array; InitializeDefaults then creates it.
		/// </summary>
		[OptionalField]
		public CharacterSelectionConfig[] TrialsSelectionConfig;

		public int[] TeamSelectionIndeces;

		public bool TutorialPlayed;

		public List<Loadout> Loadouts;
		public int CurrentLoadoutIndex;

		private const int loadoutSize = 5;
		private const int characterSelectionSize = 4;
		private const int trialsCharacters = 2;

		public override void InitializeDefaults()
		{
			if (CampaignSelectionConfig == null)
			{
				CampaignSelectionConfig = new CharacterSelectionConfig();
			}

			if (CharacterSelectionConfig == null)
			{
				// Four slots, each preset to the character at its own index, with Difficulty -1.
				CharacterSelectionConfig = new CharacterSelectionConfig[characterSelectionSize];

				for (int i = 0; i < CharacterSelectionConfig.Length; i++)
				{
					CharacterSelectionConfig[i] = new CharacterSelectionConfig
					{
						CharacterIndex = i,
						Difficulty = -1,
					};
				}
			}

			// Runs even when the configs came from a save, so older skin arrays get widened.
			UpdateSkinSelectionArray(CharacterSelectionConfig);

			if (TrialsSelectionConfig == null)
			{
				TrialsSelectionConfig = new CharacterSelectionConfig[trialsCharacters];

				for (int i = 0; i < TrialsSelectionConfig.Length; i++)
				{
					TrialsSelectionConfig[i] = new CharacterSelectionConfig
					{
						CharacterIndex = i,
						Difficulty = -1,
					};
				}
			}

			UpdateSkinSelectionArray(TrialsSelectionConfig);

			if (TeamSelectionIndeces == null)
			{
				// Default teams for four slots alternate between team 0 and team 1.
				TeamSelectionIndeces = new int[]
				{
					0, 1, 0, 1
				};
			}

			if (Loadouts == null)
			{
				// The five preset loadouts are built only when no list was saved; a saved list is
				// kept as is.
				Loadouts = new List<Loadout>();

				Loadouts.Add(new Loadout
				{
					Items = new List<string>
					{
						"haste", "shield"
					}
				});

				Loadouts.Add(new Loadout
				{
					Items = new List<string>
					{
						"shield", "death_ray"
					}
				});

				Loadouts.Add(new Loadout
				{
					Items = new List<string>
					{
						"haste", "fireball"
					}
				});

				Loadouts.Add(new Loadout
				{
					Items = new List<string>
					{
						"shield", "fireball", "fireball", "fireball"
					},

					SpellCinematicDisabled = true
				});

				Loadouts.Add(new Loadout
				{
					Items = new List<string>
					{
						"death_ray", "death_ray", "death_ray"
					},

					SpellCinematicDisabled = true
				});
			}

			// Pads the list with empty loadouts up to five but never trims a longer one. For
			// example, a saved list of 3 gains 2 empty entries.
			if (Loadouts.Count < loadoutSize)
			{
				for (int i = Loadouts.Count; i < loadoutSize; i++)
				{
					Loadouts.Add(new Loadout());
				}
			}
		}

		private void UpdateSkinSelectionArray(CharacterSelectionConfig[] configs)
		{
			// Uses every character except those flagged IsNotPlayable, so the array size also
			// covers locked characters.
			var characters = Game.GlobalResources.GetCharacters(includeLocked: true);

			foreach (var config in configs)
			{
				if (config.SkinIndeces == null)
				{
					config.SkinIndeces = new int[characters.Length];
				}

				// Arrays only ever grow. With 10 saved entries and 12 characters, entries 10 and
				// 11 are added as 0.
				if (config.SkinIndeces.Length < characters.Length)
				{
					// Resize, preserving contents
					Array.Resize(ref config.SkinIndeces, characters.Length);
				}
			}
		}
	}
}
