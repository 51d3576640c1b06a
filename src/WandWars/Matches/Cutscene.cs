/*
 * Campaign cutscene match. Start spawns each player the campaign does not spawn itself, with input
 * off. Run plays the director's pre-announce sequence, saves progress, waits a second and hands
 * over to the next campaign state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace WandWars
{
	public class Cutscene : MatchBase
	{
		private CutsceneLevel level;
		
		public Cutscene(string levelName, List<Player> playerList, MatchConfig config = null) : base(levelName, playerList, config)
		{
		}
		
		public override void Start()
		{
			base.Start();
			
			PlayerInput.Enabled = false;
			
			PlayerSpawn spawn = GetSpawnForNumPlayers(players.Count);
			
			for(int i = 0; i < players.Count; i++)
			{
				Player player = players[i];
				
				CampaignEntity ce = CampaignDirector.GetCampaignEntity(player.Character.ShortName);
				
				if(ce != null && ce.SpawnManually)
					continue;
				
				// Player i takes spawn point i, so the chosen spawn group needs at least as many
				// points as there are players.
				spawn.gameObject.SetActive(true);
				spawn.SpawnCharacter(player, spawn.SpawnPoints[i]);
			}
			
			CampaignDirector.OnCampaignMatchStart(this);
		}

		public override IEnumerator Run()
		{
			inGameMenuRoutine = StartCoroutine(InGameMenu());
			
			yield return StartCoroutine(CampaignDirector.OnBeforeRoundAnnounce(this));
			
			CampaignDirector.SaveCampaignProgress(this);
			
			StopCoroutine(inGameMenuRoutine);
			
			yield return new WaitForSeconds(1);
			
			CampaignDirector.CreateNextCampaignState(this);
			
			Quit = true;
		}

		public static PlayerSpawn GetSpawnForNumPlayers(int count)
		{
			CutsceneLevel l = Level.Instance as CutsceneLevel;
			PlayerSpawn spawn = null;
			
			// Zero to two players use the two-player group, three use the three-player group, and
			// four or more use the four-player group.
			if(count < 3)
			{
				spawn = l.PlayerSpawnsTwo;
			}
			else if(count == 3)
			{
				spawn = l.PlayerSpawnsThree;
			}
			else if(count > 3)
			{
				spawn = l.PlayerSpawnsFour;
			}
			
			return spawn;
		}
	}
}
