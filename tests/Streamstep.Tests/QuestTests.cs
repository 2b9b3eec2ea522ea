/*
 * Exercises dialogue conditions, the quest chains and shop trading on the shared game. Talk opens
 * a building's interaction by name; Option fetches a node from a person's first dialogue by its
 * paraphrase; and VisibleOptions finds which answers the popup actually shows by moving the mouse
 * down it and recording what DrawPopup marks as hovered. Tests call ChooseOption and
 * EffectPopupButtonAction directly instead of clicking, then check quest phases, inventory and
 * gold.
 */
using System.Collections.Generic;
using System.Linq;
using BrothersForeverNS;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Streamstep.Tests
{
    [Collection("Game")]
    public class QuestTests
    {
        readonly GameHost host;
        public QuestTests(GameHost host) { this.host = host; }

        /// <summary>
        /// Finds the node whether or not the popup currently shows it; Single throws when no node,
        /// or more than one, has that paraphrase.
        /// </summary>
        DialogueNode Option(string person, string paraphrase)
        {
            return host.Game.DialoguePersons[person].Dialogues[0].Options.Single(o => o.Paraphrase == paraphrase);
        }

        void Talk(string house)
        {
            // Single throws unless exactly one obstacle has that name.
            host.Game.InteractWithBuilding(host.Obstacles.Single(o => o.Name == house));
        }

        /// <summary>The answers that the dialogue popup offers, found by moving the mouse over it.</summary>
        List<string> VisibleOptions()
        {
            List<string> shown = new List<string>();
            host.Game.VoiceQueue.Clear();
            SpriteBatch sb = host.Get<SpriteBatch>("spriteBatch");
            sb.Begin();
            // Samples x 317 every 10 pixels from y 60 to 710; each answer is recorded once, when
            // first met, so the list runs top to bottom.
            for (int y = 60; y < 720; y += 10)
            {
                host.Set("newMs", new MouseState(317, y, 0, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released));
                // Cleared before each draw so a value from the previous row is not counted again.
                host.Set("DialogueNodeMouseOver", null);
                host.Call("DrawPopup", host.Game.ActivePopup);
                DialogueNode over = host.Get<DialogueNode>("DialogueNodeMouseOver");
                if (over != null && !shown.Contains(over.Paraphrase)) shown.Add(over.Paraphrase);
            }
            sb.End();
            return shown;
        }

        [Fact]
        public void DialogueOptionsAreHiddenAndShownByTheirConditions()
        {
            host.NewGame();
            host.Do(() =>
            {
                host.Player.Ammo = 10;
                Talk("Town Hall");
                // Talking at the Town Hall is expected to raise the 10 ammo to
                // MINIMUM_TOWNHALL_AMMO_LEVEL.
                Assert.Equal(host.Game.MINIMUM_TOWNHALL_AMMO_LEVEL, host.Player.Ammo);
                Assert.Equal(new[] { "Is there any work for me?", "Tell me about Streamstep.", "Goodbye." }, VisibleOptions());
                host.Game.ChooseOption(Option("Townhaller", "Is there any work for me?"));
                host.Game.ChooseOption(Option("Townhaller", "Tell me about Streamstep."));
                // Once both questions have been chosen, neither is shown again, leaving only
                // Goodbye.
                Assert.Equal(new[] { "Goodbye." }, VisibleOptions());
                // Phase 2 of CHALICE is the condition that shows the hand-in answer.
                host.Player.GetQuest("CHALICE").Phase = 2;
                // The previous two questions stay hidden even after the phase changes.
                Assert.Equal(new[] { "I have brought the Silver Chalice.", "Goodbye." }, VisibleOptions());
                host.Game.ChooseOption(Option("Townhaller", "Goodbye."));
                Assert.Null(host.Game.CurrentDialogue);
            });
        }

        [Fact]
        public void TheChaliceQuestIsGivenAdvancedByTheTempleAndFinishedAtTheTownHall()
        {
            host.NewGame();
            host.Do(() =>
            {
                Talk("Town Hall");
                host.Game.ChooseOption(Option("Townhaller", "Is there any work for me?"));
                Quest q = host.Player.GetQuest("CHALICE");
                Assert.Equal(0, q.Phase);
                Assert.Equal(host.Game.GetQuestInstruction("CHALICE", 0), q.Instruction);
                host.Enter(host.Obstacles.Single(o => o.EnvironmentDungeonEntranceName == "Abandoned Temple"));
                // Looting the temple chest that has ID DEFAULT_ENVIRONWISE_OBSTACLEID moves the
                // quest from phase 0 straight to 2.
                host.Game.LootChest(host.Obstacles.Single(o => o.ID == BrothersForever.DEFAULT_ENVIRONWISE_OBSTACLEID));
                Assert.Equal(2, q.Phase);
                // Leaving through Exit returns to Streamstep, where the Town Hall can be found
                // again.
                host.Enter(host.Obstacles.Single(o => o.Name == "Exit"));
                // Gold and XP are captured just before the hand-in, so the asserts measure only
                // the reward.
                int gold = host.Player.Gold, xp = host.Player.XP;
                Talk("Town Hall");
                host.Game.ChooseOption(Option("Townhaller", "I have brought the Silver Chalice."));
                Assert.True(q.Completed);
                Assert.DoesNotContain(host.Player.Inventory.Items, i => i.Name == "Silver Chalice");
                Assert.True(host.Player.Gold > gold);
                Assert.True(host.Player.XP > xp);
            });
        }

        [Fact]
        public void TheGoldfishQuestEndsOnlyWhenAGoldfishIsHandedOver()
        {
            host.NewGame();
            host.Do(() =>
            {
                Talk("Goldfisher's house");
                host.Game.ChooseOption(Option("Goldfisher", "Can I help you with something?"));
                host.Game.ChooseOption(Option("Goldfisher", "About the goldfish..."));
                Quest q = host.Player.GetQuest("GOLDFISH");
                Assert.False(q.Completed);
                // The first attempt is expected to queue exactly one voice line, whose first
                // subtitle says there is no goldfish.
                Assert.Contains("no goldfish", host.Game.VoiceQueue.Single().Subtitles[0].Line);
                host.Game.GrantPlayerItem(Item.Goldfish);
                int gold = host.Player.Gold;
                host.Game.ChooseOption(Option("Goldfisher", "About the goldfish..."));
                Assert.True(q.Completed);
                // Empty proves that the goldfish was taken and that nothing else was added by the
                // reward.
                Assert.Empty(host.Player.Inventory.Items);
                Assert.True(host.Player.Gold > gold);
            });
        }

        [Fact]
        public void TheRiddleQuestAdvancesWithTheRightAnswerAndEndsAtTheRiddler()
        {
            host.NewGame();
            host.Do(() =>
            {
                Talk("Riddler's house");
                host.Game.ChooseOption(Option("Riddler", "Do you have a task for me?"));
                host.Enter(host.Obstacles.Single(o => o.EnvironmentDungeonEntranceName == "Abandoned Temple"));
                Obstacle chest = host.Obstacles.First(o => o.ChestRiddle != null);
                host.Game.OpenRiddleDialogue(chest.ChestRiddle, chest);
                // RightAnswer counts from 1 while Buttons counts from 0; for example, RightAnswer
                // 2 presses Buttons[1].
                host.Game.EffectPopupButtonAction(host.Game.ActivePopup, host.Game.ActivePopup.Buttons[chest.ChestRiddle.RightAnswer - 1]);
                Quest q = host.Player.GetQuest("RIDDLE");
                // Solving the riddle chest moves RIDDLE to phase 1, which the Riddler's answer
                // below depends on.
                Assert.Equal(1, q.Phase);
                host.Enter(host.Obstacles.Single(o => o.Name == "Exit"));
                Talk("Riddler's house");
                host.Game.ChooseOption(Option("Riddler", "I have solved a riddle chest."));
                Assert.True(q.Completed);
            });
        }

        [Fact]
        public void TheShopSellsBuysAndRefusesQuestItems()
        {
            host.NewGame();
            host.Do(() =>
            {
                Talk("Shop");
                Popup trade = host.Game.ActivePopup;
                Inventory merchant = trade.MerchantInventory;
                host.Player.Gold = 500;
                host.Game.globalSettings.ConfirmEveryPurchase = false;
                // MouseOverButton None makes the click act on the selected item instead of on a
                // menu button.
                host.Set("MouseOverButton", MenuButtons.None);
                host.Set("selectedInventory", merchant);
                host.Set("selectedItemNum", merchant.ItemNums.Single(n => n.Item.Name == "Ammo Kit"));
                host.Click();
                // With confirmation off, the click buys at once: 500 gold minus the 120 price
                // leaves 380.
                Assert.Equal(500 - 120, host.Player.Gold);
                Assert.Single(host.Player.Inventory.Items, i => i.Name == "Ammo Kit");
                // The merchant is expected to keep four Ammo Kits after selling one.
                Assert.Equal(4, merchant.Items.Count(i => i.Name == "Ammo Kit"));

                host.Game.globalSettings.ConfirmEveryPurchase = true;
                host.Game.GrantPlayerItem(Item.Goldfish);
                host.Set("selectedInventory", host.Player.Inventory);
                host.Set("selectedItemNum", host.Player.Inventory.ItemNums.Single(n => n.Item.Name == "Goldfish"));
                host.Click();
                // With ConfirmEveryPurchase on, selling opens a confirmation popup tagged
                // CONFIRMTRADE instead of trading at once.
                Popup confirm = host.Game.ActivePopup;
                Assert.Equal("CONFIRMTRADE", confirm.Tag);
                host.Game.EffectPopupButtonAction(confirm, confirm.Buttons[0]);
                // Trace: the goldfish sells for 120, so gold returns from 380 to 500, and the
                // trade popup is active again once the confirmation closes.
                Assert.Equal(500 - 120 + 120, host.Player.Gold);
                Assert.Equal(2, merchant.Items.Count(i => i.Name == "Goldfish"));
                Assert.Same(trade, host.Game.ActivePopup);

                host.Game.GrantPlayerItem(Item.SilverChalice);
                host.Set("selectedItemNum", host.Player.Inventory.ItemNums.Single(n => n.Item.Name == "Silver Chalice"));
                // A quest item is refused: no confirmation opens and the chalice stays with the
                // player.
                host.Click();
                Assert.Same(trade, host.Game.ActivePopup);
                Assert.Contains(host.Player.Inventory.Items, i => i.Name == "Silver Chalice");
                Assert.DoesNotContain(merchant.Items, i => i.Name == "Silver Chalice");
                // Set back because globalSettings belongs to the shared game and later tests read
                // it.
                host.Game.globalSettings.ConfirmEveryPurchase = false;
            });
        }
    }
}
