/*
 * Runs one arcade trial: Prepare either spawns a knight on a boss round or builds a queue of
 * point-budgeted waves, sometimes with a squire, and assigns loot to the planned enemies, while
 * Start turns input off and places turrets. Tick then takes one wave at a time from the queue,
 * runs SpawnWave as a coroutine on the match, counts down timed waves and declares victory once
 * the queue and allWaveEntities are both empty. OnEntityDied keeps allWaveEntities, the current
 * wave and waveByEntity in step, awards points and drops items. OnFailure stops turrets and clears
 * the field over several seconds.
 */
using UnityEngine;
using Staple;
using System.Collections;
using System.Linq;
using System.Collections.Generic;

namespace WandWars
{
	/// <summary>
	/// Trial extends TrialBase and can be overriden to create new trial types
	/// </summary>
	public class Trial : TrialBase
	{
		#region Properties

		public float EnemySkillProgression
		{
			// The float cast keeps the division fractional; with 12 stages, TrialIndex 6 gives 6 /
			// 12 / 4 = 0.125, and the value reaches 1 at TrialIndex 48.
			get { return (float)TrialIndex / levelProgression.Length / 4f; }
		}

		/// <summary>
		/// Every third trial is a boss round (TrialIndex 2, 5, 8, ...).
		/// </summary>
		public bool IsBossRound { get { return (TrialIndex + 1) % 3 == 0; } }
		/// <summary>
		/// Integer division: TrialIndex 2 gives 1, TrialIndex 5 gives 2, and the first two trials
		/// give 0.
		/// </summary>
		public int BossLevel { get { return (TrialIndex + 1) / 3; } }
		/// <summary>
		/// Truncated and floored at 1, so BossLevel 5 gives 5 / 2.3 = 2.17, which becomes 2.
		/// </summary>
		public int SquireLevel { get { return Mathf.Max(1, (int)(BossLevel / 2.3f)); } }
		#endregion

		#region Members

		/// <summary>
		/// Waves still to be spawned; Tick dequeues them in order.
		/// </summary>
		protected Queue<Wave> waves = new Queue<Wave>();
		/// <summary>
		/// Every planned enemy that has not died yet, spawned or not; victory needs this list
		/// empty.
		/// </summary>
		protected List<WaveEntity> allWaveEntities = new List<WaveEntity>();
		/// <summary>
		/// Maps a spawned entity back to its plan so OnEntityDied can find it; Add throws if the
		/// same entity is added twice.
		/// </summary>
		protected Dictionary<GameEntity, WaveEntity> waveByEntity = new Dictionary<GameEntity, WaveEntity>();
		protected Wave currentWave;
		protected List<Turret> turrets = new List<Turret>();

		protected List<WeightedItem> powerupList;

		protected bool failure;
		protected bool victory;
		/// <summary>
		/// Time.time at victory, used by IsTrialInProgress to hold boss rounds open.
		/// </summary>
		protected float victoryTime;

		protected Knight trackedKnightEntity;
		protected KnightHUD knightHUD;
		protected bool isPremadeWave;

		protected bool hasSquire;
		/// <summary>
		/// Spawn cost of the squire, subtracted from the wave point pool so the squire uses up part
		/// of the budget.
		/// </summary>
		protected int squireCost;

		#endregion

		#region Methods

		public override void Start()
		{
			// Input stays off here; Prepare or SpawnWave turns it back on.
			PlayerInput.Enabled = false;
			SetupTurrets();
		}

		public override void OnTeleportedOut()
		{

		}

		public override bool IsTrialInProgress()
		{
			if (IsBossRound)
			{
				// Boss rounds stay in progress for BossVictoryDelay seconds after victory.
				return !victory || Time.time - victoryTime < resources.BossVictoryDelay;
			}

			return !victory;
		}

		public override void Tick()
		{
			// Once the trial is decided, no more waves are started.
			if (victory || failure)
				return;

			if (currentWave == null)
			{
				if (waves.Count > 0)
				{
					currentWave = waves.Dequeue();
					Match.StartCoroutine(SpawnWave(currentWave));
				}
				else
				{
					// Victory needs an empty queue and no living wave entity; turrets are told to
					// stop after their next shot.
					if (allWaveEntities.Count <= 0)
					{
						victoryTime = Time.time;
						victory = true;
						for (var i = 0; i < turrets.Count; i++)
						{
							turrets[i].StopAfterNextFire = true;
						}
					}
				}
			}
			else
			{
				// Only timed waves count down; the wave's IsComplete decides when Tick may start
				// the next one.
				if (currentWave.IsTimed)
					currentWave.TimeRemaining -= Time.deltaTime;

				if (currentWave.IsComplete)
					currentWave = null;
			}
		}

		public override void OnFailure()
		{
			// TrialBase is not a MonoBehaviour, so the coroutine runs on the match.
			Match.StartCoroutine(OnFailureAsync());
		}

		private IEnumerator OnFailureAsync()
		{
			failure = true;

			for (var i = 0; i < turrets.Count; i++)
			{
				turrets[i].StopAfterNextFire = true;
			}

			if (IsBossRound && trackedKnightEntity != null)
			{
				var ai = trackedKnightEntity.GetComponent<KnightAI>();
				if (ai != null)
				{
					// Stops the boss from summoning more enemies after the players have failed.
					ai.NumberOfSummons = 0;
				}
			}

			// Balls implode after 4 seconds, one second before the coroutine below resumes.
			Match.ExecuteAfter(4f, () =>
			{
				foreach (var ball in Ball.Balls)
				{
					ball.Implode();
				}
			});

			yield return new WaitForSeconds(5f);

			if (knightHUD != null)
			{
				knightHUD.Enabled = false;
			}

			// Teleports out one random remaining enemy every 0.2 seconds; an entry is removed only
			// when its object exists and is active.
			while (allWaveEntities.Count > 0)
			{
				var entity = allWaveEntities.PickRandom();
				if (entity.Entity != null && entity.Entity.gameObject.activeInHierarchy)
				{
					entity.Entity.TeleportOut(false);
					allWaveEntities.Remove(entity);
				}

				yield return new WaitForSeconds(0.2f);
			}
		}

		public IEnumerator SpawnWave(Wave wave)
		{
			// A boss round only turns input on here, because its knight was already spawned in
			// Prepare.
			if (IsBossRound)
			{
				PlayerInput.Enabled = true;
			}
			else if (!failure)
			{
				yield return Level.TrialSpawner.Show();
				EnsureBall();

				for (var i = 0; i < wave.Entities.Count; i++)
				{
					var waveEntity = wave.Entities[i];
					// The computer player is shared by all spawns, so its difficulty is set to
					// each enemy's skill just before that enemy spawns.
					ArcadeDirector.ComputerPlayer.BotDifficulty = waveEntity.Skill;
					// The delay argument i * 0.2 staggers the spawns, so the third enemy appears
					// 0.4 seconds after the first.
					var entity = Level.TrialSpawner.SpawnUsingCrystal(waveEntity.Prefab, ArcadeDirector.ComputerPlayer, null, false, true, false, true, null, i * 0.2f, null);
					entity.Died += OnEntityDied;
					waveEntity.Entity = entity;
					waveByEntity.Add(entity, waveEntity);
					ConfigureEntity(waveEntity);
				}

				//disable level when we're not waiting for the premade wave to all spawn
				if (!isPremadeWave || waves.Count <= 0)
				{
					Level.TrialSpawner.Enabled = false;
				}
			}

            // Perks are notified for every wave, boss rounds included.
            foreach (Player player in ArcadeDirector.Players)
                foreach (Perk perk in player.SelectedPerks)
                    perk.OnWaveSpawned(this);
		}

        public override IEnumerator AfterPlayersSpawned()
        {
			if (IsBossRound || hasSquire)
            {
				// Only boss knights show their name on the HUD; squires do not.
				knightHUD.Enabled = true;

				if(!hasSquire)
					knightHUD.ShowingName = true;

				// The knight or squire is the first entry, because SpawnKnight adds it before
				// PrepareWaves adds anything.
				trackedKnightEntity = allWaveEntities[0].Entity as Knight;
				trackedKnightEntity.SetStartingDirection(trackedKnightEntity.transform.GetDirection2D(ArcadeDirector.Players[0].PrimaryEntity.transform));
				trackedKnightEntity.SpeechBubble.SetLargeBubbleSize();
				trackedKnightEntity.SpeechBubble.ClampToViewport = true;
				trackedKnightEntity.SpeechBubble.Speech.Action = ArcadeDirector.Players[0].Actions.A;

				var rant = hasSquire ? resources.SquireRants.PickRandom() : resources.KnightRants.PickRandom();
				// Waits until player 0 presses the A action assigned to the speech bubble.
				yield return trackedKnightEntity.SpeechBubble.Speech.SayAndWaitForButton(rant);
				yield return new WaitForSeconds(1f);
				knightHUD.ShowingName = false;
				EnsureBall();

				yield return new WaitForSeconds(0.7f);
			}
		}

		public override IEnumerator Prepare()
		{
			if (IsBossRound)
			{
				SpawnKnight(resources.Knights.PickRandom(), false);
			}
			else
			{
				// after a minimum number of trials, possibly spawn a squire
				if (resources.MinSquireAppearanceTrial < TrialIndex)
				{
					// Once trials pass MinSquireAppearanceTrial, each roll either spawns a squire
					// and resets the chance to 0.15, or raises it by the increment plus 0.007 per
					// trial index (at TrialIndex 10 the extra part is 0.07).
					if (Random.value < ArcadeDirector.Session.SquireChance)
					{
						hasSquire = true;
						var squire = resources.Squires.PickRandom();
						squireCost = squire.SpawnCost;
						SpawnKnight(squire, true);
						// Drops the squire's own wave from the queue, so the squire is tracked
						// only through allWaveEntities and waveByEntity.
						waves.Dequeue();

						ArcadeDirector.Session.SquireChance = 0.15f;
					}
					else
					{
						ArcadeDirector.Session.SquireChance += resources.SquireChanceIncrement + (0.007f * TrialIndex);
					}
				}

				PlayerInput.Enabled = true;

				PrepareWaves();
				int value = allWaveEntities.Count;
				
				if (hasSquire)
					--value; 

				Level.TrialSpawner.Setup(value);
			}

			//wait for players to spawn
			if (IsBossRound || hasSquire)
			{
				// Input stays off while characters are being shown, then AfterPlayersSpawned plays
				// the rant.
				PlayerInput.Enabled = false;
				yield return new WaitForSeconds(Level.PlayerSpawn.CharacterShowDelay);
			}

			foreach (var player in ArcadeDirector.Players)
				foreach (var perk in player.SelectedPerks)
					perk.OnTrialPrepared(this);
		}

		/// <summary>
		/// Calculates the waves, entities, and powerups for the trial
		/// </summary>
		private void PrepareWaves()
		{
			// Used as the number of waves, or for a premade trial as the number of entities;
			// premade waves hold one entity each, so both counts match.
			var entityCount = GetNumberOfWaves(TrialIndex);

			// Point budget for all waves together, minus the squire's cost.
			var totalPoints = GetPointPool(TrialIndex) - squireCost;

			PremadeTrial premadeWave = null;
			int premadeWavePatternIndex = 0;
			if(resources.PremadeTrialMinTrialIndex < TrialIndex)
            {
				if (Random.value<ArcadeDirector.Session.PremadeWaveChance)
				{
					isPremadeWave = true;
					premadeWave = resources.PremadeTrials.PickRandom();
					entityCount = GetNumberOfPremadeWaveEntities(TrialIndex);
					// A hit resets the premade chance to 0.05 and a miss raises it by
					// PremadeTrialChanceIncrement.
					ArcadeDirector.Session.PremadeWaveChance = 0.05f;
				}
				else
				{
					ArcadeDirector.Session.PremadeWaveChance += resources.PremadeTrialChanceIncrement;
				}
			}

			// Tracks UniquePerTrial entities across all waves of this trial, so each appears at
			// most once per trial.
			List<ArcadeEntity>BossEntities = new List<ArcadeEntity>();

			for (int i = 0; i < entityCount; i++)
			{
				// Even share of the budget; for example, 31 points over 3 waves gives 10 per wave.
				var pointPool = (int)((float)totalPoints / entityCount);

				// The fractional index grows across the waves, so later waves may hold more
				// enemies.
				var maxNumberOfEntities = GetMaxNumberOfEntities(TrialIndex + (float)i / entityCount);

				// Integer Random.Range excludes the upper bound, so this adds 0 to max-1, plus 2
				// points per wave index.
				pointPool += Random.Range(0, maxNumberOfEntities) + (i * 2);

				var waveStats = new Dictionary<ArcadeEntity, int>();
				foreach (var entity in resources.EntityPool)
					waveStats.Add(entity, 0);

				var wave = new Wave();
				wave.IsTimed = true;

                //increase time depending on the boss level
                if (!isPremadeWave)
                {
					// Later waves get more time, for example wave 2 gets 2 * WaveTime; the
					// boss-level bonus is capped at 12 seconds.
					wave.TimeRemaining = (i + 1) * resources.WaveTime + (Mathf.Min(12f, BossLevel * resources.BonusWaveTimePerBossNumber));
                }
                else
                {
					//load the wave time from the premade wave
					wave.TimeRemaining = premadeWave.TimeBetweenWaves;
				}

				while (wave.Value < pointPool && wave.Entities.Count < maxNumberOfEntities)
				{
					ArcadeEntity pick = null;

					if (!isPremadeWave)
					{
						//find all entities that have not surpassed their max count
						var possibleEntities = resources.EntityPool.Where(x => x.MinTrialIndex <= TrialIndex).ToList();
						for (int j = 0; j < possibleEntities.Count; j++)
						{
							var possibleEntity = possibleEntities[j];
							if (waveStats[possibleEntity] >= possibleEntity.MaxCount || (possibleEntity.UniquePerTrial && BossEntities.Contains(possibleEntity)))
							{
								possibleEntities.Remove(possibleEntity);
								j--;
							}
						}

						//while there are possible entities (points don't matter),
						while (possibleEntities.Count > 0)
						{
							//pick a random item
							var possibleEntity = possibleEntities.PickWeighted();

							//if the entity fits into the point pool,
							if (possibleEntity.SpawnCost <= pointPool - wave.Value)
							{
								pick = possibleEntity;
								waveStats[pick]++;
								if (pick.UniquePerTrial) BossEntities.Add(pick);
								break;
							}
							else
							{
								possibleEntities.Remove(possibleEntity);
							}
						}
					}
                    else
                    {
						// First throws if no pool entity has the pattern name; the pattern index
						// carries over between waves, so the pattern keeps cycling through the
						// whole trial.
						pick = resources.EntityPool.First(x => x.Name == premadeWave.EntityPattern[premadeWavePatternIndex]);
						premadeWavePatternIndex = (int)Mathf.Repeat(premadeWavePatternIndex + 1, premadeWave.EntityPattern.Length);


					}

					if (pick == null)
						break;

					var waveEntity = new WaveEntity()
					{
						Name = pick.Name,
						Skill = (int)pick.SkillRange.Evaluate(EnemySkillProgression),
						EnemyIndex = allWaveEntities.Count,
						Prefab = pick.Prefabs.PickRandom(),
						Points = pick.Points,
						HeartDropChance = pick.HeartDropChance,
						NumHearts = pick.NumHearts
					};

                    if (pick.AllowSpawnShield)
                    {
						waveEntity.ShieldChance = GetChanceOfShield(TrialIndex + (float)i / entityCount);
					}

					if (!isPremadeWave)
					{
						wave.Value += pick.SpawnCost;
					}
					else
                    {
						//add massive points to make it stop spawning instantly after only one entity is spawned
						wave.Value += 99999;
					}

					wave.Entities.Add(waveEntity);
					allWaveEntities.Add(waveEntity);
				}

				// Waves that received no entity are not queued.
				if (wave.Value > 0)
					waves.Enqueue(wave);
			}

			powerupList = new List<WeightedItem>();
			foreach (var item in Game.GlobalResources.Items)
			{
				if (excludedPowerups.Contains(item.Key))
					continue;

				var powerup = item.Value;
				// Each powerup's chance is scaled by its arcade curve at TrialIndex / 15.
				powerup.Chance = powerup.Chance * item.Value.ArcadeChanceCurve.Evaluate(ArcadeDirector.Session.TrialIndex / 15f);
				powerupList.Add(powerup);
			}

			//spawn loot by adding it to entities
			var dropRate = resources.PowerupDropRate.PickRandom() + ArcadeDirector.Session.PowerupDropRateBonus;

			// Truncated, so a rate of 0.3 with 10 enemies gives 3 loot rolls; the same enemy can
			// receive more than one.
			var lootCount = (int)(dropRate * allWaveEntities.Count);
			for (int i = 0; i < lootCount; i++)
			{
				var index = Random.Range(0, allWaveEntities.Count);
				allWaveEntities[index].Loot += 1;
			}
		}

		private void SpawnKnight(ArcadeEntity knight, bool isSquire)
		{
			int knightLevel = BossLevel;
			if (isSquire)
			{
				knightLevel = SquireLevel;
			}

			var wave = new Wave();
			// Skill rises by KnightSkillIncrement per level above 1 and is capped at the range
			// maximum; points grow by 25 per level.
			var waveEntity = new WaveEntity()
			{
				Name = knight.Name,
				Skill = (int)Mathf.Min(knight.SkillRange.Min + (knightLevel - 1) * resources.KnightSkillIncrement, knight.SkillRange.Max),
				EnemyIndex = allWaveEntities.Count,
				Prefab = knight.Prefabs.PickRandom(),
				Points = knight.Points + 25 * knightLevel,
			};
			wave.Entities.Add(waveEntity);
			allWaveEntities.Add(waveEntity);

			waves.Enqueue(wave);

			ArcadeDirector.ComputerPlayer.BotDifficulty = waveEntity.Skill;
			// Knights and squires spawn right away at the player spawn, not through the trial
			// spawner used by SpawnWave.
			var entity = Level.PlayerSpawn.Spawn(waveEntity.Prefab, ArcadeDirector.ComputerPlayer, null, false, true, false, true, Vector3.zero);
			entity.Died += OnEntityDied;
			waveEntity.Entity = entity;
			waveByEntity.Add(entity, waveEntity);

			// Random.Range(1, 3) gives 1 or 2, so level 2 gets 1 or 2 plus round(1.3) = 1; squires
			// instead draw from NumHearts, and ConfigureEntity may still add hearts.
			waveEntity.Lives = Random.Range(1, 3) + Mathf.RoundToInt(knightLevel * 0.65f);
			if (isSquire)
			{
				waveEntity.Lives = knight.NumHearts.PickRandomInt();
			}
			ConfigureEntity(waveEntity);

			knightHUD = Scene.InstantiateInScene<KnightHUD>(resources.KnightHUD);
			knightHUD.SetEntity(entity);
			knightHUD.Name.text = waveEntity.DisplayName;
		}

		void OnEntityDied(GameEntity entity, GameObject killSource)
		{
			// Unsubscribes so the handler runs once per entity; the dictionary lookup below throws
			// for an entity that was never registered.
			entity.Died -= OnEntityDied;

			var waveEntity = waveByEntity[entity];

			if (currentWave != null)
				currentWave.Entities.Remove(waveEntity);

			allWaveEntities.Remove(waveEntity);

			if(waveEntity.Name.StartsWith("knight"))
            {
				// A knight drops a perk card (chance reset to 0.25) or a respawn gem (chance
				// raised by 0.2).
				if (Random.value < ArcadeDirector.Session.BossPerkCardChance)
				{
					ArcadeDirector.Session.BossPerkCardChance = 0.25f;
					DropItem(entity, resources.PerkCardPrefab);
				}
				else
				{
					ArcadeDirector.Session.BossPerkCardChance += 0.2f;
					DropItem(entity, resources.RespawnGem.Prefab);
				}
            }
			
			ArcadeDirector.Session.Points += waveEntity.Points;
			
			if (killSource != null)
			{
				Player player = null;

				// Kill credit goes to the owner of the killing ball, or of the spell if no ball is
				// found.
				var ball = killSource.GetComponent<Ball>();

				if (ball != null)
				{
					if (ball.Owner != null)
					{
						player = ball.Owner.Player;
					}
				}
				else
				{
					var spell = killSource.GetComponent<Spell>();

					if (spell != null && spell.Owner != null && spell.Owner.Player != null)
					{
						player = spell.Owner.Player;
					}
				}

				if (player != null)
				{
					player.TrialsPoints += waveEntity.Points;
				}
			}


			// When the last enemy dies, balls implode and a spell card may drop; a miss multiplies
			// the chance by 1.7.
			if (allWaveEntities.Count <= 0)
			{
				foreach (var ball in Ball.Balls)
				{
					ball.Implode();
				}

				if (Random.value < ArcadeDirector.Session.SpellCardChance)
                {
					DropItem(entity, resources.SpellCardItems.PickWeighted().Prefab);
					ArcadeDirector.Session.SpellCardChance = 0.25f;
				}
                else
                {
					ArcadeDirector.Session.SpellCardChance *= 1.7f;
				}
			}

			if (waveEntity.Name.StartsWith("knight") || waveEntity.Name.StartsWith("squire"))
			{
				Match.ExecuteAfter(2f, () => { knightHUD.Enabled = false; });
			}

			// Each loot point from PrepareWaves drops one random powerup and each life drops one
			// respawn gem.
			for (int i = 0; i < waveEntity.Loot; i++)
			{
				DropItem(entity, powerupList.PickRandom().Prefab);
			}

			for (int i = 0; i < waveEntity.Lives; i++)
			{
				DropItem(entity, resources.RespawnGem.Prefab);
			}
		}

		private void ConfigureEntity(WaveEntity waveEntity)
		{
			//do general configurations
			waveEntity.Entity.Inventory.Disabled = true;

			if (Random.value < waveEntity.HeartDropChance)
			{
				waveEntity.Lives += waveEntity.NumHearts.PickRandomInt();
			}

			if(Random.value < waveEntity.ShieldChance)
            {
				waveEntity.Entity.GivePowerup("shield", true);
				// Points are read in OnEntityDied, so a shielded enemy is worth double.
				waveEntity.Points *= 2;
			}

			if (waveEntity.Name.StartsWith("knight"))
			{
				string generatedName = string.Empty;

				// The passive lists are copied with ToList, because ConfigureKnightEntity removes
				// entries from the pool it is given.
				ConfigureKnightEntity(waveEntity.Entity, resources.KnightPassives.ToList(), resources.KnightBaseHealth, BossLevel, out generatedName);

				waveEntity.DisplayName = generatedName;
			}
			else if(waveEntity.Name.StartsWith("squire"))
            {
				string generatedName = string.Empty;
				ConfigureKnightEntity(waveEntity.Entity, resources.SquirePassives.ToList(), resources.SquireBaseHealth, SquireLevel, out generatedName);

				waveEntity.DisplayName = generatedName;
			}
			

		}

		/// <summary>
		/// Health is the base plus 2 per level above 1 plus 0 to 2; up to knightLevel passives are
		/// drawn and each drawn passive leaves the pool, and one whose inhibitor is already chosen,
		/// or which is blacklisted, is discarded.
		/// </summary>
		public static void ConfigureKnightEntity(GameEntity waveEntity, List<KnightPassive> passivesPool, int baseHealth, int knightLevel, out string generatedName, List<KnightPassive> blackListedPassives = null)
        {
			waveEntity.Inventory.Disabled = true;

			waveEntity.Health = baseHealth + 2 * (knightLevel - 1) + Random.Range(0, 3);
			List<KnightPassive> addedPassives = new List<KnightPassive>();
			while (addedPassives.Count < knightLevel && passivesPool.Count > 0)
			{
				var passive = passivesPool.PickRandom();

				var remove = false;

				foreach (var inhibitor in passive.Inhibitors)
				{
					if (addedPassives.Contains(inhibitor))
					{
						passivesPool.Remove(passive);
						remove = true;
						break;
					}
				}
				if (blackListedPassives != null && blackListedPassives.Contains(passive))
				{
					passivesPool.Remove(passive);
					remove = true;
				}
				if(!remove)
                {
					passivesPool.Remove(passive);
					addedPassives.Add(passive);
				}
			}

			//Set knight name
			generatedName = ArcadeDirector.ArcadeResources.KnightNames.PickRandom();

			//if a ton of passives are assigned, just give it a crazy name
			var crazyName = addedPassives.Count > 6;

			//apply passives
			for (int i = 0; i < addedPassives.Count; i++)
			{
				var passive = addedPassives[i];
				passive.Apply(waveEntity, knightLevel);

				// The first adjective is appended after "the", the second goes before the name,
				// the last is joined with "and" and the rest with commas: three passives give "B
				// Name the A and C".
				if(!crazyName)
                {
					var adjective = passive.Adjectives.PickRandom();
					if (i == 0)
					{
						generatedName = generatedName + " the " + adjective.WrapInColor(passive.TextColor);
					}
					else if (i == 1)
					{
						generatedName = adjective.WrapInColor(passive.TextColor) + " " + generatedName;
					}
					else if (i == addedPassives.Count - 1)
					{
						generatedName = generatedName + " and " + adjective.WrapInColor(passive.TextColor);
					}
					else
					{
						generatedName = generatedName + ", " + adjective.WrapInColor(passive.TextColor);
					}
				}
				
			}

			// With more than six passives, one godly adjective replaces the list.
			if(crazyName)
            {
				generatedName = generatedName + " the " + ArcadeDirector.ArcadeResources.KnightGodlyAdjectives.PickRandom();
			}

			//apply spell sequence
			var sequence = ArcadeDirector.ArcadeResources.KnightSpellSequences.PickRandom();
			sequence.Apply(waveEntity, knightLevel);
		}

		void DropItem(GameEntity entity, PowerupItem itemPrefab)
		{
			var item = Scene.InstantiateInScene<PowerupItem>(itemPrefab, entity.transform.position, Quaternion.identity);
			var body = item.GetOrAddComponent<Rigidbody2D>();
			if (body != null)
			{
				// insideUnitCircle has length at most 1 and the integer range gives 20 to 59, so
				// the impulse goes in a random direction and stays below 60.
				var force = (Random.insideUnitCircle * Random.Range(20, 60));
				body.AddForce(force, ForceMode2D.Impulse);
			}
		}

		void SetupTurrets()
		{
			// Boss rounds get no turrets.
			if (IsBossRound)
			{
				return;
			}

			var numberOfTurrets = GetNumberOfTurrets(TrialIndex);
			if (numberOfTurrets > 0)
			{
				var spawns = TurretSpawn.Spawns.ToList();

				var appliedSpawns = new List<TurretSpawn>();
				while (appliedSpawns.Count < numberOfTurrets && spawns.Count > 0)
				{
					var spawn = spawns.PickRandom();

					var isTooClose = false;
					for (int i = 0; i < appliedSpawns.Count; i++)
					{
						var dist = Vector3.Distance(appliedSpawns[i].transform.position, spawn.transform.position);
						// Spawns within 2.5 units of an accepted one are rejected; each candidate
						// is tried only once, so fewer turrets than requested may appear.
						if (dist <= 2.5f)
						{
							isTooClose = true;
							break;
						}
					}

					spawns.Remove(spawn);

					if (isTooClose)
						continue;

					appliedSpawns.Add(spawn);
					var turret = Scene.InstantiateInScene<Turret>(resources.TurretPrefab, spawn.transform.position, Quaternion.identity);
					// Turrets take the first team's tag, start disabled and get a random spell.
					turret.SpellOwner.SetTag(Game.GlobalResources.Teams[0].TeamTag);
					turret.SetDirection(spawn.AllowedDirections.PickRandom());
					turret.SetState(Turret.TurretState.Disabled);
					turret.CurrentSpellIndex = Random.Range(0, turret.Spells.Length);
					turrets.Add(turret);
				}
			}
		}

		#endregion
	}
}
