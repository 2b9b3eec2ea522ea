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
                Assert.Equal(new Vector2(2.5f, 21.5f), host.Player.Location);
                Monster killed = host.Game.Monsters[0];
                int monsters = host.Game.Monsters.Count;
                host.Game.EnemyKilled(killed);
                Obstacle chest = host.Obstacles.First(o => o.Type == ObstacleType.Chest && o.ChestRiddle != null);
                host.Game.LootChest(chest);
                Obstacle door = host.Obstacles.First(o => o.Type == ObstacleType.Door);
                door.Open = true;

                host.Enter(host.Obstacles.Single(o => o.Name == "Exit"));
                Assert.Equal("Streamstep", host.Game.CurrentEnvironment.Name);
                Assert.Equal(new Vector2(143f, 243f), host.Player.Location);

                EnterTemple();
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
                int gold = chest.Inventory.Gold;
                host.Game.OpenRiddleDialogue(chest.ChestRiddle, chest);
                Popup riddle = host.Game.ActivePopup;
                Assert.Equal(PopupType.Riddle, riddle.Type);
                Assert.Equal(chest.ChestRiddle.Question, riddle.Text);
                host.Game.EffectPopupButtonAction(riddle, riddle.Buttons.First(b => b.Tag != chest.ChestRiddle.RightAnswer.ToString()));
                Assert.True(chest.Locked);
                Assert.Equal(0, host.Player.Gold);
                Assert.Null(host.Game.ActivePopup);

                host.Game.OpenRiddleDialogue(chest.ChestRiddle, chest);
                host.Game.EffectPopupButtonAction(host.Game.ActivePopup, host.Game.ActivePopup.Buttons[chest.ChestRiddle.RightAnswer - 1]);
                Assert.False(chest.Locked);
                Assert.Equal(gold, host.Player.Gold);
            });
        }

        [Fact]
        public void LootingTheMainChestGivesItsGoldAndTheChaliceAndAdvancesTheQuest()
        {
            host.NewGame();
            host.Do(() =>
            {
                host.Game.EffectDialogueSpecialAction("GIVEQUEST CHALICE");
                EnterTemple();
                Assert.Equal(1, host.Player.GetQuest("CHALICE").Phase);
                Obstacle main = host.Obstacles.Single(o => o.ID == BrothersForever.DEFAULT_ENVIRONWISE_OBSTACLEID);
                main.Inventory.Gold = 40;
                host.Game.LootChest(main);
                Assert.Equal(40, host.Player.Gold);
                Assert.Contains(host.Player.Inventory.Items, i => i.Name == "Silver Chalice");
                Assert.Equal(2, host.Player.GetQuest("CHALICE").Phase);
                Assert.Empty(main.Inventory.Items);
                Assert.True(main.Open);
            });
        }
    }
}
