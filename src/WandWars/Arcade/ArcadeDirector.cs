/*
 * Runs an arcade run as static shared state. LoadChallenge resets the session and each player's
 * lives, points and perk pools, then builds the first trial match through CreateChallengeMatch,
 * which gets a fresh trial and stage from PickNextTrial. Between trials, CleanupPerks ages
 * selected perks and returns expired ones to the pool, RollPerks draws perk cards from a pool, and
 * SelectPerk turns a chosen card into a live Perk on a player. All of these read the same Session,
 * players list and CurrentTrial, so LoadChallenge has to run before any of the others.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Staple;
using UnityEngine;
using Random = UnityEngine.Random;

namespace WandWars
{
  public static class ArcadeDirector
  {
    public static ArcadeSession Session { get; private set; }
    /// <summary>
    /// PickNextTrial also treats this as the previous trial, whose stage it avoids; null means no
    /// trial has run yet in this run.
    /// </summary>
    public static TrialBase CurrentTrial { get; private set; }
    public static Player ComputerPlayer { get; private set; }
    public static ArcadeResources ArcadeResources { get; set; }

    private static List<Player> players;
    private static int stageIndex;
    private static Arcade challenge;
    /// <summary>
    /// PickNextTrial indexes these templates: entry 0 is the normal trial and entry 1 the tutorial.
    /// Only each template's type and Name are used to build a new trial.
    /// </summary>
    private static List<TrialBase> trialTypes = new List<TrialBase>
    {
      new Trial { Name = "Arcane Arena" },
      new TrialTutorial { Name = "Trial Tutorial" }
    };

    private static Dictionary<TrialBase, int> waveIndexByType;

    public static List<Player> Players
    {
      get { return players; }
    }

    public static GameState LoadChallenge(List<Player> playerList, bool startWithTutorial = false)
    {
      // Clearing CurrentTrial lets PickNextTrial choose any stage for the first trial of the run.
      CurrentTrial = null;
      challenge = null;

      ComputerPlayer = new Player(null, PlayerNumber.None, null, Game.GlobalResources.Teams[0], true);
      ComputerPlayer.IgnoreTeamOutline = true;

      players = playerList;
      Session = new ArcadeSession();

      if (startWithTutorial)
      {
        // A trial index of -1 makes PickNextTrial choose the tutorial template. It also limits
        // RollPerks to perks whose MinimumLevel is -1 or less.
        Session.TrialIndex = -1;
      }

      foreach (Player player in players)
      {
        // ToList gives each player a list of its own, so removing picked perks from one pool
        // changes neither the resource arrays nor other players' pools.
        player.PerkPool = ArcadeResources.Perks.ToList();
        player.DroppablePool = ArcadeResources.DroppablePerks.ToList();
        player.Lives = 3;
        player.TrialsPoints = 0;
      }

      if (Game.Leaderboard != null)
      {
        Game.Leaderboard.Init();
      }

      // Session must already be set at this point, because PickNextTrial reads its TrialIndex.
      return CreateChallengeMatch();
    }

    /// <summary>
    /// Call this once per finished trial. Every selected perk counts one more trial. A perk with a
    /// positive LastsThisManyTrials expires when its count reaches that limit; for example, a limit
    /// of 2 removes it on the second call. A limit of 0 keeps it for good.
    /// </summary>
    public static void CleanupPerks()
    {
      foreach (Player player in players)
      {
        for (int i = 0; i < player.SelectedPerks.Count; i++)
        {
          Perk perk = player.SelectedPerks[i];
          perk.TrialCount++;
          if (perk.MetaData.LastsThisManyTrials > 0 && perk.TrialCount >= perk.MetaData.LastsThisManyTrials)
          {
            player.PerkPool.Add(perk.MetaData);
            player.SelectedPerks.Remove(perk);
            // Steps back so the element that shifted into slot i is not skipped after the removal.
            i--;
          }
        }
      }
    }

    public static void OnTrialFailure(Arcade match)
    {
    }

    /// <summary>
    /// Returns up to count perks. It first keeps the perks unlocked at the current trial index
    /// whose prerequisites all appear among the player's selected perks, then draws from those by
    /// weight without replacement. It returns fewer than count when candidates run out, and an
    /// empty pool gives an empty list.
    /// </summary>
    public static List<PerkMetaData> RollPerks(int count, Player player, List<PerkMetaData> perkPool)
    {
      List<PerkMetaData> potentialPerks = new List<PerkMetaData>();
      for (int i = 0; i < perkPool.Count; i++)
      {
        PerkMetaData perk = perkPool[i];
        if (Session.TrialIndex >= perk.MinimumLevel)
        {
          if (perk.Prerequisites.Length > 0)
          {
            bool hasPrerequisites = true;
            foreach (PerkMetaData preReq in perk.Prerequisites)
            {
              if (player.SelectedPerks.FirstOrDefault(x => x.MetaData == preReq) == null)
              {
                hasPrerequisites = false;
                break;
              }
            }
            if (hasPrerequisites)
            {
              potentialPerks.Add(perk);
            }
          }
          else
          {
            potentialPerks.Add(perk);
          }
        }
      }

      List<PerkMetaData> cards = new List<PerkMetaData>();
      while (cards.Count < count && potentialPerks.Count > 0)
      {
        PerkMetaData cardItem = potentialPerks.PickWeighted();

        bool isBlocked = false;
        foreach (var inhibitor in cardItem.Inhibitors)
        {
          // A candidate that lists an already drawn card as an inhibitor is dropped from the
          // candidates. Only the new card's Inhibitors are checked, not those of cards drawn
          // earlier.
          if (cards.Contains(inhibitor))
          {
            potentialPerks.Remove(cardItem);
            isBlocked = true;
            break;
          }
        }

        if (!isBlocked)
        {
          potentialPerks.Remove(cardItem);
          cards.Add(cardItem);
        }
      }

      return cards;
    }

    /// <summary>
    /// MetaData is set before OnPerkSelected because perks such as HealthPerk read
    /// MetaData.NumberValue inside that call.
    /// </summary>
    public static Perk SelectPerk(Player player, PerkMetaData perkMetaData)
    {
      Perk perk = Activator.CreateInstance(PerkMetaData.PerkTypes[perkMetaData.Type]) as Perk;
      perk.MetaData = perkMetaData;
      perk.OnPerkSelected(player);

      // A perk that replaces its prerequisites removes them from the player's selection, and they
      // are not put back into PerkPool.
      if (perkMetaData.ReplacePrerequisites && perkMetaData.Prerequisites.Length > 0)
      {
        for (int i = 0; i < player.SelectedPerks.Count; i++)
        {
          if (perkMetaData.Prerequisites.Contains(player.SelectedPerks[i].MetaData))
          {
            player.SelectedPerks.Remove(player.SelectedPerks[i]);
            i--;
          }
        }
      }

      player.SelectedPerks.Add(perk);
      // Removing the card from both pools keeps it from being rolled or dropped again while the
      // player holds it. CleanupPerks returns expired cards to PerkPool only.
      player.PerkPool.Remove(perk.MetaData);
      player.DroppablePool.Remove(perk.MetaData);
      return perk;
    }

    /// <summary>
    /// Builds the Arcade match for the next trial with a score limit of 3, then links the trial to
    /// that match.
    /// </summary>
    public static GameState CreateChallengeMatch()
    {
      MatchConfig config = new MatchConfig();
      config.ScoreLimit = 3;
      config.MatchType = MatchType.Trials;

      CurrentTrial = PickNextTrial();

      challenge = new Arcade(CurrentTrial.Stage, players, config);
      CurrentTrial.Match = challenge;

      return challenge;
    }

    /// <summary>
    /// Creates a new instance of the chosen template's runtime type, which needs a parameterless
    /// constructor. It copies the template's Name and the session's trial index onto the new trial.
    /// </summary>
    private static TrialBase PickNextTrial()
    {
      int trialCounter = 0;
      if (Session.TrialIndex == -1)
      {
        trialCounter = 1;
      }

      TrialBase trialType = trialTypes[trialCounter];
      TrialBase trial = (TrialBase)Activator.CreateInstance(trialType.GetType());

      trial.TrialIndex = Session.TrialIndex;
      trial.Name = trialType.Name;
      if (CurrentTrial != null)
      {
        // Stages that match the previous trial's stage, compared without regard to case, are left
        // out so the next trial does not repeat it.
        trial.Stage = trial.GetStages().Where(x => x.ToLower() != CurrentTrial.Stage.ToLower()).ToArray().PickRandom();
      }
      else
      {
        trial.Stage = trial.GetStages().PickRandom();
      }

      return trial;
    }
  }
}
