/*
 * Covers saving and loading a game, the settings file, the options screens and using an inventory
 * item. The save test changes the player and world in the temple, saves to slot 3 through a
 * SAVEORLOAD confirmation, starts another new game and loads the file back, so every asserted
 * value has to come from the file. Several tests change globalSettings on the shared game and
 * write the real settings file, setting some values back at the end.
 */
using System.IO;
using System.Linq;
using BrothersForeverNS;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Streamstep.Tests
{
    [Collection("Game")]
    public class SaveTests
    {
        readonly GameHost host;
        public SaveTests(GameHost host) { this.host = host; }

        [Fact]
        public void ASavedGameLoadsBackThePlayerAndTheWorld()
        {
            host.NewGame();
            // Filled in on the game thread and read in the second block after the reload.
            int killedID = 0, xp = 0, gold = 0;
            Vector2 killedAt = Vector2.Zero;
            // Save3 matches the SlotSelected 3 given to the confirmation popup below.
            string file = BrothersForever.settingsDirectory + "/Save3.xml";
            host.Do(() =>
            {
                // Gives CHALICE through the special action directly, without any dialogue.
                host.Game.EffectDialogueSpecialAction("GIVEQUEST CHALICE");
                host.Enter(host.Obstacles.Single(o => o.EnvironmentDungeonEntranceName == "Abandoned Temple"));
                Monster killed = host.Game.Monsters[0];
                killedID = killed.PersonalID;
                killedAt = killed.Location;
                // EnemyKilled leaves a corpse at killedAt, which must still be there after
                // loading.
                host.Game.EnemyKilled(killed);
                host.Game.LootChest(host.Obstacles.First(o => o.ChestRiddle != null));
                // With the first monster gone, index 0 now holds a different one, which is saved
                // wounded and moved.
                Monster wounded = host.Game.Monsters[0];
                wounded.HP = 1.5f;
                wounded.Location = new Vector2(6.5f, 19.5f);
                host.Player.Onetimes.Add("TOWNHALL_STORY");
                host.Player.NextWeapon();
                host.Player.HP = 7.5f;
                host.Player.Location = new Vector2(5.5f, 20.5f);
                xp = host.Player.XP;
                gold = host.Player.Gold;

                // Deleting first means the slot can only show the temple if this save wrote it.
                File.Delete(file);
                Popup confirm = Popup.CreateConfirm("", null, "SAVEORLOAD", "SAVEORLOAD", "Yes", "No");
                confirm.IsSave = true;
                confirm.SlotSelected = 3;
                // Buttons[0] is the "Yes" button, and with IsSave set it writes the game into the
                // selected slot.
                host.Game.EffectPopupButtonAction(confirm, confirm.Buttons[0]);
                Assert.Equal("Abandoned Temple", Popup.CreateSaveLoadDialog(false).Savefiles[3].CurrentEnvironment);
            });
            // A fresh game puts the world back in Streamstep, so the temple state found after
            // loading can only come from the file.
            host.NewGame();
            host.Do(() =>
            {
                host.Game.StartOrLoadGame(new StartOrLoadGameParams(false, file));
                Character p = host.Player;
                Assert.Equal("Abandoned Temple", host.Game.CurrentEnvironment.Name);
                Assert.Equal(new Vector2(5.5f, 20.5f), p.Location);
                Assert.Equal(7.5f, p.HP);
                Assert.Equal(xp, p.XP);
                Assert.Equal(gold, p.Gold);
                Assert.Equal("Shotgun", p.EquippedWeapon.Name);
                Assert.Equal(1, p.GetQuest("CHALICE").Phase);
                Assert.Contains("TOWNHALL_STORY", p.Onetimes);
                Assert.Contains(p.Inventory.Items, i => i.Name.StartsWith("Antique Item"));
                Assert.DoesNotContain(host.Game.Monsters, m => m.PersonalID == killedID);
                // Exact float comparison: the values set before saving must come back unchanged.
                Assert.Contains(host.Game.Monsters, m => m.HP == 1.5f && m.Location == new Vector2(6.5f, 19.5f));
                Obstacle chest = host.Obstacles.First(o => o.ChestRiddle != null);
                Assert.False(chest.Locked);
                // The chest is expected unlocked and empty after loading, as the loot left it.
                Assert.Equal(0, chest.Inventory.Gold);
                Assert.Equal(killedAt, host.Obstacles.Single(o => o.Type == ObstacleType.Corpse).Location);
            });
        }

        [Fact]
        public void SettingsAreWrittenAndReadBackWithOneInstallID()
        {
            host.Do(() =>
            {
                // With no settings file, LoadSettings has to create settings and a new non-empty
                // InstallID.
                File.Delete(host.Game.settingsFilename);
                host.Game.LoadSettings();
                string id = host.Game.globalSettings.InstallID;
                Assert.False(string.IsNullOrEmpty(id));

                GameSettings s = host.Game.globalSettings;
                s.MusicVolume = 0.25f;
                s.HlaskyFrequency = HlaskyFrequencies.All_Level3;
                s.ConfirmEveryPurchase = true;
                host.Game.Save(host.Game.settingsFilename, s);
                // Cleared so that every value asserted next must come from the file that was just
                // written.
                host.Game.globalSettings = default(GameSettings);
                host.Game.LoadSettings();
                Assert.Equal(0.25f, host.Game.globalSettings.MusicVolume);
                Assert.Equal(HlaskyFrequencies.All_Level3, host.Game.globalSettings.HlaskyFrequency);
                Assert.True(host.Game.globalSettings.ConfirmEveryPurchase);
                // Reading the file back must keep the same InstallID, not make a new one.
                Assert.Equal(id, host.Game.globalSettings.InstallID);
                host.Game.globalSettings.ConfirmEveryPurchase = false;
            });
        }

        [Fact]
        public void TheOptionsResolutionListSetsTheWindowAndTheSettings()
        {
            host.Do(() =>
            {
                host.Game.NewPopup(Popup.CreateOptions());
                host.Set("MouseOverButton", MenuButtons.VideoModeSlider);
                // The slide value is the last index of Resolutions, so the click selects the last
                // resolution.
                host.Set("MouseOverSlide", (float)(host.Game.Resolutions.Count - 1));
                host.Click();
                Resolution r = host.Game.Resolutions.Last();
                Assert.Equal(r.Width, host.Game.globalSettings.PreferredWindowWidth);
                Assert.Equal(r.Width, host.Game.GraphicsDevice.PresentationParameters.BackBufferWidth);
                // Reloading from disk shows that the height was written to the settings file and
                // not only set in memory.
                host.Game.LoadSettings();
                Assert.Equal(r.Height, host.Game.globalSettings.PreferredWindowHeight);
                host.Game.SetResolution(1024, 768);
                host.CloseTalk();
            });
        }

        [Fact]
        public void TheOldOptionsScreenSlidersSetTheVolumeOnlyWhilePressed()
        {
            host.Do(() =>
            {
                host.CloseTalk();
                float volume = host.Game.globalSettings.MusicVolume;
                // Built from SCREENWIDTH and SCREENHEIGHT, this is the area the test treats as the
                // music slider, 300 wide and 60 tall.
                Rectangle slider = new Rectangle(host.Get<int>("SCREENWIDTH") / 2 - 350 + 370, host.Get<int>("SCREENHEIGHT") / 2 - 250 + 20, 300, 60);
                Microsoft.Xna.Framework.Graphics.SpriteBatch sb = host.Get<Microsoft.Xna.Framework.Graphics.SpriteBatch>("spriteBatch");
                host.Set("IsOptionsDisplayed", true);
                foreach (ButtonState button in new[] { ButtonState.Pressed, ButtonState.Released })
                {
                    // Trace: pressed at 75 of the slider's 300 pixels gives 75 / 300 = 0.25;
                    // released at 240 would give 0.8, yet the volume must stay 0.25.
                    int x = slider.X + (button == ButtonState.Pressed ? 75 : 240);
                    host.Set("newMs", new MouseState(x, slider.Y + 30, 0, button, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released));
                    sb.Begin();
                    // DrawOptions reads newMs while drawing, so it runs before Update.
                    host.Game.DrawOptions(0f);
                    sb.End();
                    // An empty previous mouse state means no earlier press is carried into this
                    // Update.
                    host.Set("oldMs", new MouseState());
                    host.Call("Update", new GameTime(System.TimeSpan.Zero, System.TimeSpan.FromSeconds(1 / 60.0)));
                    Assert.Equal(0.25f, host.Game.globalSettings.MusicVolume);
                }
                host.Set("IsOptionsDisplayed", false);
                host.Game.globalSettings.MusicVolume = volume;
                // The original volume is saved back to the real settings file.
                host.Game.Save(host.Game.settingsFilename, host.Game.globalSettings);
            });
        }

        [Fact]
        public void AHealthKitClickedInTheInventoryRestoresHP()
        {
            host.NewGame();
            host.Do(() =>
            {
                host.Game.GrantPlayerItem(Item.HealthKit);
                host.Player.HP = 2f;
                host.Game.NewPopup(Popup.CreatePlayerMenu());
                host.Set("PlayerMenuTabSelected", PlayerMenuTab.Inventory);
                host.Set("MouseOverButton", MenuButtons.None);
                // Single relies on the health kit being the only item after a new game.
                host.Set("selectedItemNum", host.Player.Inventory.ItemNums.Single());
                host.Click();
                // Clicking the kit in the inventory tab restores full HP and uses up the kit.
                Assert.Equal(host.Player.MaxHP, host.Player.HP);
                Assert.Empty(host.Player.Inventory.Items);
            });
        }
    }
}
