/*
 * Spawns a helper bot on team 1 when a trial is prepared and removes it when the trial ends. The
 * entity field holds the most recent bot and links the two hooks.
 */
using Staple;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace WandWars
{
  public class FriendInNeedPerk : Perk
  {
    private PlayerController entity;

    public override void OnTrialPrepared(TrialBase trial)
    {
      // The bot gets a character that no match player is using, a difficulty taken from
      // NumberValue, and a shield. Its inventory is disabled only after the shield has been added.
      List<Character> usedChars = trial.Match.Players.Select(x => x.Character).ToList();
      Player bot = new Player(Game.GlobalResources.GetCharacters(true).Where(x => !usedChars.Contains(x)).ToList().PickRandom(), PlayerNumber.None, null, Game.GlobalResources.Teams[1], true);
      bot.BotDifficulty = (int)MetaData.NumberValue;
      bot.IgnoreTeamColor = true;
      entity = Level.PlayerSpawn.Spawn(bot.Character.Prefab, bot) as PlayerController;
      var shield = Staple.Scene.InstantiateInScene(Game.GlobalResources.Items["shield"].Prefab);
      entity.Inventory.AddPowerupToInventory(shield, true);
      entity.Inventory.Disabled = true;
      entity.SpeechBubble.SetLargeBubbleSize();
      entity.SpeechBubble.ClampToViewport = true;
      entity.SpeechBubble.Speech.Say(bot.Character.Greetings.PickRandom());
    }

    public override void OnTrialEnded(TrialBase trial, MatchBase match)
    {
      if (entity != null)
      {
        entity.SpeechBubble.Speech.Say(entity.Player.Character.Farewells.PickRandom());
        // Removal waits on ExecuteAfter(3, ...) so the farewell can be shown. The inner null check
        // covers a bot destroyed in the meantime, which Unity's overloaded null test reports as
        // null.
        match.ExecuteAfter(3, () =>
        {
          if (entity != null)
          {
            entity.Player.RemoveEntity(entity);
            entity.TeleportOut(false);
          }
        });
      }
    }
  }
}
