/*
 * Drives trips between the town and the Abandoned Temple through the shared host. Each test starts
 * a new game and does its game work inside host.Do. The tests check that the temple keeps a killed
 * monster, a looted chest, an opened door and a corpse across leaving and re-entering, and across
 * saves loaded in town. They also check that a riddle chest unlocks and pays out only for the
 * right answer. EnterTemple walks the player through the one town obstacle whose dungeon entrance
 * is named "Abandoned Temple".
 */
using System;
using System.Linq;
using BrothersForeverNS;
using Microsoft.Xna.Framework;
using Xunit;

namespace Streamstep.Tests
{
    [Collection("Game")]
    public class TempleTests
    {
        readonly GameHost host;
        public TempleTests(GameHost host) { this.host = host; }

        void EnterTemple()
        {
            // Single fails the test at once if the town has no such entrance or more than one.
            host.Enter(host.Obstacles.Single(o => o.EnvironmentDungeonEntranceName == "Abandoned Temple"));
        }

        [Fact]
        public void TheTempleIsEnteredAndLeftAndFoundAsItWasLeft()
        {
            host.NewGame();
            host.Do(() =>
            {
                EnterTemple();
                Assert.Equal("Abandoned Temple", host.Game.CurrentEnvironment.Name);
                // Entering puts the player at (2.5, 21.5) facing +X, and leaving through Exit puts
                // the player at (143, 243) facing -Y.
                Assert.Equal(new Vector2(2.5f, 21.5f), host.Player.Location);
                Assert.Equal(1f, host.Player.Heading.X, 4);
                // The victim and the monster count are kept so the re-entered temple can be
                // compared against them.
                Monster killed = host.Game.Monsters[0];
                int monsters = host.Game.Monsters.Count;
                host.Game.EnemyKilled(killed);
                // LootChest empties the first riddle chest without going through its riddle.
                Obstacle chest = host.Obstacles.First(o => o.Type == ObstacleType.Chest && o.ChestRiddle != null);
                host.Game.LootChest(chest);
                Obstacle door = host.Obstacles.First(o => o.Type == ObstacleType.Door);
                door.Open = true;

                host.Enter(host.Obstacles.Single(o => o.Name == "Exit"));
                Assert.Equal("Streamstep", host.Game.CurrentEnvironment.Name);
                Assert.Equal(new Vector2(143f, 243f), host.Player.Location);
                Assert.Equal(-1f, host.Player.Heading.Y, 4);

                EnterTemple();
                // The killed monster stays gone by PersonalID, and the chest stays unlocked with
                // no gold, still listed, next to the open door and exactly one corpse.
                Assert.Equal(monsters - 1, host.Game.Monsters.Count);
                Assert.DoesNotContain(host.Game.Monsters, m => m.PersonalID == killed.PersonalID);
                Assert.False(chest.Locked);
                Assert.Equal(0, chest.Inventory.Gold);
                Assert.Contains(chest, host.Obstacles);
                Assert.True(door.Open);
                Assert.Single(host.Obstacles, o => o.Type == ObstacleType.Corpse);
            });
        }

        [Fact]
        public void ARiddleChestOpensOnlyToTheRightAnswer()
        {
            host.NewGame();
            host.Do(() =>
            {
                EnterTemple();
                Obstacle chest = host.Obstacles.First(o => o.Type == ObstacleType.Chest && o.ChestRiddle != null);
                // The chest's gold is recorded first, because a right answer must move exactly
                // this amount to the new player, who still has 0 gold after the wrong answer.
                int gold = chest.Inventory.Gold;
                host.Game.OpenRiddleDialogue(chest.ChestRiddle, chest);
                Popup riddle = host.Game.ActivePopup;
                Assert.Equal(PopupType.Riddle, riddle.Type);
                Assert.Equal(chest.ChestRiddle.Question, riddle.Text);
                // Any button whose Tag is not the right answer's number counts as wrong: the chest
                // stays locked, no gold moves, and the popup closes.
                host.Game.EffectPopupButtonAction(riddle, riddle.Buttons.First(b => b.Tag != chest.ChestRiddle.RightAnswer.ToString()));
                Assert.True(chest.Locked);
                Assert.Equal(0, host.Player.Gold);
                Assert.Null(host.Game.ActivePopup);

                host.Game.OpenRiddleDialogue(chest.ChestRiddle, chest);
                // RightAnswer counts from 1, so the right button is at RightAnswer - 1. For
                // example, RightAnswer 3 selects Buttons[2].
                host.Game.EffectPopupButtonAction(host.Game.ActivePopup, host.Game.ActivePopup.Buttons[chest.ChestRiddle.RightAnswer - 1]);
                Assert.False(chest.Locked);
                Assert.Equal(gold, host.Player.Gold);
            });
        }

        /// <summary>Saves to a slot through the Save popup's confirm, then loads it as the Load popup's Yes hands it to its loading thread.</summary>
        void SaveAndLoad(int slot)
        {
            // A SAVEORLOAD confirm flagged as a save for this slot writes the game when its first
            // button is pressed.
            Popup save = Popup.CreateConfirm("", null, "SAVEORLOAD", "SAVEORLOAD", "Yes", "No");
            save.IsSave = true;
            save.SlotSelected = slot;
            host.Game.EffectPopupButtonAction(save, save.Buttons[0]);
            // The file just written, Save{slot}.xml under settingsDirectory, is then loaded
            // directly.
            host.Game.StartOrLoadGame(new StartOrLoadGameParams(false, BrothersForever.settingsDirectory + "/Save" + slot + ".xml"));
            // The screen is forced to Level and the briefing is left, so play resumes in town
            // after the load.
            host.Set("CurrentScreen", Enum.Parse(typeof(BrothersForeverNS.Screen), "Level"));
            host.Game.LeaveBriefing();
        }

        [Fact]
        public void TheTempleKeepsItsLootedChestAndDeadMonsterThroughSavesMadeInTown()
        {
            host.NewGame();
            // These values are captured outside host.Do so the second block can find the same
            // chest and monster after the load.
            int id = 0, killedID = 0;
            Vector2 at = Vector2.Zero;
            host.Do(() =>
            {
                EnterTemple();
                Obstacle chest = host.Obstacles.First(o => o.Type == ObstacleType.Chest && o.ChestRiddle != null);
                id = chest.ID;
                at = chest.Location;
                host.Game.LootChest(chest);
                killedID = host.Game.Monsters[0].PersonalID;
                host.Game.EnemyKilled(host.Game.Monsters[0]);
                host.Enter(host.Obstacles.Single(o => o.Name == "Exit"));
                // Slot 4 is saved and loaded in town. Slot 5 then re-saves that loaded state, so
                // the temple's changes must survive a save made from a load.
                SaveAndLoad(4);
                // saved again at once, before the temple is entered
                SaveAndLoad(5);
                EnterTemple();
            });
            // Three frames run between re-entering the temple and checking it.
            host.Frames(3);
            host.Do(() =>
            {
                Obstacle chest = host.Obstacles.Single(o => o.ID == id);
                Assert.Equal(at, chest.Location);
                Assert.False(chest.Locked);
                Assert.Equal(0, chest.Inventory.Gold);
                Assert.Empty(chest.Inventory.Items);
                Assert.DoesNotContain(host.Game.Monsters, m => m.PersonalID == killedID);
                Assert.Single(host.Obstacles, o => o.Type == ObstacleType.Corpse);
            });
        }
    }
}
