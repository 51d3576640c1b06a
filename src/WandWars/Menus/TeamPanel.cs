/*
 * Team assignment screen with one selection box per lobby player, each starting at the saved team
 * index. Ready holds only while the boxes use at least two different teams. The Run loop reacts to
 * three inputs. Back restores device colours for human players and returns to the previous panel.
 * Action3 enters a CPU setup mode that lasts until Back. Accept saves the teams and then starts
 * the match after 0.4 seconds for Merlinball, or goes to the next panel otherwise. Exit also
 * writes the teams back and removes the box listeners.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using InControl;
using Staple;

namespace WandWars
{
    public class TeamPanel : Panel 
    {
        public TeamSelectionBox TeamBoxPrefab;
        public Transform Container;
        public MenuButton ReadyButton;
        public MenuButton CPUSetupEnter;
        public MenuButton CPUSetupBack;
        public Sprite[] CPUPortraits;

        List<TeamSelectionBox> boxes = new List<TeamSelectionBox>();
        bool ready = false;
        /// <summary>
        /// True when any lobby player is a bot; it gates the CPU setup button and the Action3 mode.
        /// </summary>
        bool hasBots = false;

        public override void Enter()
        {
            base.Enter();
            hasBots = false;
            // This value is provisional; OnBoxValueChanged at the end of Enter sets the real
            // value.
            ready = true;
            ReadyButton.Enter();
            Container.DestroyChildren();
            boxes.Clear();
            
            for (int i = 0; i < GameLobby.Players.Count; i++)
            {
                var box = Instantiate(TeamBoxPrefab);
                box.transform.SetParent(Container, false);
                box.SetPlayer(GameLobby.Players[i]);
                box.SetState(TeamSelectionBox.SelectionState.Active);
                
                if (box.Player.IsBot)
                {
                    hasBots = true;
                    // CPUPortraits is indexed by player slot, so it needs an entry for every slot
                    // a bot can occupy.
                    box.Portrait.sprite = CPUPortraits[i];
                }

                box.SetTeam(Game.UISettings.TeamSelectionIndeces[i]);
                box.OnValueChanged.AddListener(OnBoxValueChanged);
                boxes.Add(box);
            }
            OnBoxValueChanged();
        }

        public override void Exit()
        {
            base.Exit();
            for (int i = 0; i < boxes.Count; i++)
            {
                var box = boxes[i];
                Game.UISettings.TeamSelectionIndeces[i] = box.TeamIndex;
                box.OnValueChanged.RemoveListener(OnBoxValueChanged);
            }
        }

        protected override IEnumerator Run()
        {
            ReadyButton.Highlight();
            CPUSetupEnter.gameObject.SetActive(hasBots);
            while (true)
            {
                // A scale of zero hides the button without deactivating it, while ready is false.
                ReadyButton.transform.localScale = ready ? Vector3.one : Vector3.zero;

                if (menuActions.Back.WasPressed)
                {
                    for (var i = 0; i < boxes.Count; ++i)
                    {
                        var box = boxes[i];

                        if (box.Device != null && !box.Player.IsBot)
                        {
                            box.Device.SetDeviceColor(box.Player.Character);
                        }
                    }

                    Previous();
                }
                else if (hasBots && menuActions.Action3.WasPressed)
                {
                    ReadyButton.gameObject.SetActive(false);
                    CPUSetupEnter.gameObject.SetActive(false);
                    CPUSetupBack.gameObject.SetActive(true);
                    CPUSetupBack.Select();
                    // Focus goes to the lowest bot index, capped at 3; e.g. bots in slots 1 and 2
                    // give 1, and a sole bot in slot 4 still gives 3.
                    int firstSelectedIndex = 3;
                    for (int i = 0; i < boxes.Count; i++)
                    {
                        var box = boxes[i];
                        if (box.Player.IsBot)
                        {
                            firstSelectedIndex = Mathf.Min(i, firstSelectedIndex);
                            box.EnableCPUMode(menuActions);
                        }
                        else
                        {
                            box.SetState(TeamSelectionBox.SelectionState.Inactive);
                        }
                    }

                    UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(boxes[firstSelectedIndex].gameObject);

                    // One frame passes before Back is polled.
                    yield return null;

                    // This inner wait blocks the outer loop, so Accept and the normal Back
                    // handling are not read while in CPU mode; Back here only leaves CPU mode.
                    while (!menuActions.Back.WasPressed)
                    {
                        yield return null;
                    }

                    foreach (var box in boxes)
                    {
                        if (box.Player.IsBot)
                        {
                            box.DisableCPUMode();
                        }

                        box.SetState(TeamSelectionBox.SelectionState.Active);
                    }
                    ReadyButton.gameObject.SetActive(true);
                    CPUSetupBack.gameObject.SetActive(false);
                    CPUSetupEnter.gameObject.SetActive(true);
                    CPUSetupEnter.Select();
                }
                else if (ready && menuActions.Accept.WasPressed)
                {
                    for (int i = 0; i < boxes.Count; i++)
                    {
                        var box = boxes[i];
                        // Teams are saved here as well as in Exit, so the Merlinball path keeps
                        // them when it skips Next.
                        Game.UISettings.TeamSelectionIndeces[i] = box.TeamIndex;
                        box.SetState(TeamSelectionBox.SelectionState.Inactive);
                    }
                    ReadyButton.Select();

                    // Merlinball skips the next panel and creates the next lobby state directly
                    // after a short pause, ending this coroutine.
                    if (GameLobby.MatchConfig.MatchType == MatchType.Merlinball)
                    {
                        yield return new WaitForSeconds(0.4f);
                        GameLobby.Instance.CreateNextState();
                        yield break;
                    }
                    else
                    {
                        Next();
                    }
                }
                yield return null;
            }
        }

        void OnBoxValueChanged()
        {
            // Counts distinct team indices; e.g. teams 0, 0, 1 give two groups, so ready is true,
            // while every box on team 0 gives one, so it is false.
            ready = boxes.GroupBy(x => x.TeamIndex).Select(x => x.First()).Count() > 1;
        }
    }
}
