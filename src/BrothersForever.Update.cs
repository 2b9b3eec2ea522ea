/*
 * Runs one frame of game logic. It reads the keyboard and mouse, then compares them with the
 * previous frame's states to detect presses and releases. Input is routed in order to global
 * hotkeys, then the active popup, then level play (trading, player menu, movement, interaction,
 * shooting), and last to splash, menu, credits and loading handling. On a level it also moves
 * projectiles and monsters, sets terrain height, handles death and regeneration, animates doors,
 * starts queued voices and picks subtitles. The previous-frame states are replaced only after all
 * input handling, so every release test in between sees the same edge. At the end it animates
 * flickering, updates popups and, every two seconds, appends a player-state line under a lock and
 * starts a background send thread.
 */
using System.Diagnostics;
using System.Xml.Linq;
using FMOD;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using Debug = System.Diagnostics.Debug;
using Rectangle = Microsoft.Xna.Framework.Rectangle;
using Microsoft.Xna.Framework.Media;

namespace BrothersForeverNS
{
    public partial class BrothersForever : Game
    {
        /// <summary>
        /// Called by the XNA framework once per tick; the local mouseLeftJustClicked flag is
        /// consumed (set to false) by whichever handler acts on a click first, so the order of the
        /// blocks below decides who gets each click.
        /// </summary>
        protected override void Update(GameTime gameTime)
        {
            // Tick length in seconds, multiplied into rotation, movement, recharge, regeneration
            // and door speeds so they are per-second rates; at 60 updates per second it is about
            // 0.0167.
            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;

            // Once per second the counters gathered over the past second are shown in FPSUPSString
            // and reset; nextUPSCheckIn is moved one second from now, so a long stall does not
            // cause several resets in a row.
            if (DateTime.Now > nextUPSCheckIn)
            {
                nextUPSCheckIn = DateTime.Now.AddSeconds(1);

                FPSUPSString = "FPS: " + FPS + "; UPS: " + UPS;
                // LastFPS keeps the full count of the last second after FPS is zeroed; the level
                // block below reads it to offer lower video quality when it drops under 30.
                LastFPS = FPS;
                FPS = 0;
                UPS = 0;
            }

            // Counts this call toward the updates-per-second figure shown in the next report.
            UPS++;

            newKs = Keyboard.GetState();
            newMs = Mouse.GetState();

            // A click is counted on release: left button up now but down in the previous frame, so
            // holding the button yields exactly one click when it is let go.
            bool mouseLeftJustClicked = (newMs.LeftButton == ButtonState.Released && oldMs.LeftButton == ButtonState.Pressed);

            // ESCAPE
            if (newKs.IsKeyUp(Keys.Escape) && oldKs.IsKeyDown(Keys.Escape))
            {
                // On the splash, loading and credits screens Escape is turned into a click, so the
                // screen switch near the end advances those screens the same way a mouse click
                // does.
                if (CurrentScreen == Screen.Splash || CurrentScreen == Screen.LoadingGame || CurrentScreen == Screen.Credits)
                    mouseLeftJustClicked = true;

                if (ActivePopup != null)
                {
                    // Closing a dialogue popup also drops CurrentDialogue, otherwise the level
                    // would still treat the player as talking and keep movement and Tab blocked.
                    if (CurrentDialogue != null && ActivePopup.Type == PopupType.Dialogue)
                        CurrentDialogue = null;
                    // Escape always closes the active popup first; the Esc menu opens only when no
                    // popup is showing and the game is on a level.
                    CancelActivePopup(false);
                }
                else if (CurrentScreen == Screen.Level)
                {
                    // ESC MENU
                    NewPopup(Popup.CreateEscMenu());
                }
            }

            // FULLSCREEN
            if (clicked(Keys.Enter))
            {
                // Alt counts if it is down in either the current or the previous keyboard state.
                // The setting is written from the current mode before toggling, so it records the
                // mode being switched to; it is not saved to disk here.
                if (newKs.IsKeyDown(Keys.LeftAlt) || oldKs.IsKeyDown(Keys.LeftAlt))
                {
                    globalSettings.FullScreen = !graphics.IsFullScreen;
                    graphics.ToggleFullScreen();
                }
            }

            // ESCAPE DIALOGUE
            if (CurrentDialogue != null)
            {
                // During dialogue a click stops the playing voice line; with CurrentVoice null the
                // voice-queue block further down starts the next queued line.
                if (mouseLeftJustClicked && CurrentVoice != null && CurrentVoice.FSound.IsPlaying)
                {
                    StopVoice(CurrentVoice);
                    CurrentVoice = null;
                }
            }

            // F2 - FEEDBACK
            if (clicked(Keys.F2))
            {
                // F2 opens the feedback popup unless it is already the active popup, so holding or
                // repeating F2 does not stack copies.
                if (ActivePopup == null || ActivePopup.Type != PopupType.SendFeedback)
                    NewPopup(Popup.CreateFeedback());
            }

            // F3 - WIREFRAME
            if (newKs.IsKeyDown(Keys.F3))
            {
                // F3 switches to wireframe only while fill mode is solid, so a new RasterizerState
                // object is not created on every frame the key is held.
                if (graphics.GraphicsDevice.RasterizerState.FillMode == FillMode.Solid)
                {
                    RasterizerState rasterizerState = new RasterizerState();
                    rasterizerState.FillMode = FillMode.WireFrame;
                    graphics.GraphicsDevice.RasterizerState = rasterizerState;
                }
            }

            // Arrow keys turn at 0.1 radians per second; holding Right for one second lowers
            // Rotation by 0.1. These keys work on every screen, popup or not.
            float RotationConstant = 0.1f;

            // Right lowers Rotation, the same direction as moving the mouse right, which also
            // subtracts from Rotation in the mouse-look code.
            if (newKs.IsKeyDown(Keys.Right))
                Player.Rotation -= RotationConstant * elapsed;

            if (newKs.IsKeyDown(Keys.Left))
                Player.Rotation += RotationConstant * elapsed;

            // Up lowers YAngle, matching the mouse moving up (a negative Y distance) in the
            // mouse-look code; the ±1.1 clamp there is not applied to these keys.
            if (newKs.IsKeyDown(Keys.Up))
                Player.YAngle -= RotationConstant * elapsed;

            if (newKs.IsKeyDown(Keys.Down))
                Player.YAngle += RotationConstant * elapsed;

            if (CurrentScreen == Screen.Level)
            {
                if (ActivePopup == null || ActivePopup.Type != PopupType.SendFeedback)
                {
                    // With the menu already open, pressing the key of the selected tab closes it,
                    // and pressing another tab's key only switches tabs.
                    if (ActivePopup != null && ActivePopup.Type == PopupType.PlayerMenu)
                    {
                        if (clicked(Keys.C))
                        {
                            // The tab is compared before it is reassigned; e.g. menu on Quests and
                            // J pressed closes the menu while Quests stays selected for next time.
                            if (PlayerMenuTabSelected == PlayerMenuTab.Character)
                                TogglePlayerMenu();
                            PlayerMenuTabSelected = PlayerMenuTab.Character;
                        }
                        if (clicked(Keys.J))
                        {
                            if (PlayerMenuTabSelected == PlayerMenuTab.Quests)
                                TogglePlayerMenu();
                            PlayerMenuTabSelected = PlayerMenuTab.Quests;
                        }
                        if (clicked(Keys.I))
                        {
                            if (PlayerMenuTabSelected == PlayerMenuTab.Inventory)
                                TogglePlayerMenu();
                            PlayerMenuTabSelected = PlayerMenuTab.Inventory;
                        }
                    }
                    else
                    {
                        // No player menu open (or some other popup active): the tab is selected
                        // first and then the menu toggled, so it opens on that tab.
                        if (clicked(Keys.C)) { PlayerMenuTabSelected = PlayerMenuTab.Character; TogglePlayerMenu(); }
                        if (clicked(Keys.J)) { PlayerMenuTabSelected = PlayerMenuTab.Quests; TogglePlayerMenu(); }
                        if (clicked(Keys.I)) { PlayerMenuTabSelected = PlayerMenuTab.Inventory; TogglePlayerMenu(); }
                    }
                }
            }

            // QUALITY TURN UP/DOWN
            if (clicked(Keys.Home))
            {
                // Home and End step quality by one level between VIDEOLEVEL_LOW and
                // VIDEOLEVEL_HIGH; settings are saved on each press even when already at the
                // limit.
                if (globalSettings.VideoLevel < VIDEOLEVEL_HIGH)
                    globalSettings.VideoLevel += 1;
                Save(settingsFilename, globalSettings);
            }
            if (clicked(Keys.End))
            {
                if (globalSettings.VideoLevel > VIDEOLEVEL_LOW)
                    globalSettings.VideoLevel -= 1;
                Save(settingsFilename, globalSettings);
            }

            // clicked_Tab records that this frame's Tab was used to close a popup or the trading
            // window, so the player-menu Tab handler further down does not reopen a menu in the
            // same frame.
            bool clicked_Tab = false;
            if (ActivePopup != null)
            {
                // Mouse move update sliders continuously
                if (newMs.LeftButton == ButtonState.Pressed)
                {
                    // While the left button is held over a slider its setting follows
                    // MouseOverSlide every frame, and the settings file is saved on every frame of
                    // the drag. Only music volume is pushed to the playing music at once.
                    switch (MouseOverButton)
                    {
                        case MenuButtons.MusicVolume: globalSettings.MusicVolume = MouseOverSlide;
                            if (currentMusic != null)
                                currentMusic.Volume = globalSettings.MusicVolume;
                            Save(settingsFilename, globalSettings);
                            break;
                        case MenuButtons.SFXVolume: globalSettings.SFXVolume = MouseOverSlide;
                            Save(settingsFilename, globalSettings);
                            break;
                        case MenuButtons.VoiceVolume: globalSettings.VoiceVolume = MouseOverSlide;
                            Save(settingsFilename, globalSettings);
                            break;
                        case MenuButtons.SensitivitySlider: globalSettings.Sensitivity =MouseOverSlide;
                            Save(settingsFilename, globalSettings);
                            break;
                        default: break;
                    }
                }

                if (mouseLeftJustClicked)
                {
                    // The click is consumed here, so the trading-window, menu and options handlers
                    // later in this frame do not react to it again.
                    mouseLeftJustClicked = false;

                    switch (MouseOverButton)
                    {
                        // The four popup button slots map to Buttons[0] to Buttons[3] of the
                        // active popup, and EffectPopupButtonAction runs that button's action.
                        case MenuButtons.Popupbutton1:
                            EffectPopupButtonAction(ActivePopup, ActivePopup.Buttons[0]);
                            break;

                        case MenuButtons.Popupbutton2:
                            EffectPopupButtonAction(ActivePopup, ActivePopup.Buttons[1]);
                            break;

                        case MenuButtons.Popupbutton3:
                            EffectPopupButtonAction(ActivePopup, ActivePopup.Buttons[2]);
                            break;

                        case MenuButtons.Popupbutton4:
                            EffectPopupButtonAction(ActivePopup, ActivePopup.Buttons[3]);
                            break;

                        case MenuButtons.DialogueOption:
                            // DialogueNodeMouseOver is the option under the mouse; it is handed to
                            // SendToQueue as the player's choice.
                            SendToQueue(DialogueNodeMouseOver);
                            break;

                        case MenuButtons.ConfirmEveryPurchase:
                            globalSettings.ConfirmEveryPurchase = !globalSettings.ConfirmEveryPurchase;
                            Save(settingsFilename, globalSettings);
                            break;

                        case MenuButtons.ReturnToGame:
                            CancelActivePopup(false);
                            break;

                        case MenuButtons.ExitToWindows:
                            // Quitting and returning to the menu only stack a Confirm popup here,
                            // carrying the tag strings QUIT or RETURNTOMENU; unlike the menu
                            // screen, these button labels are fixed strings not passed through ii.
                            NewPopup(new Popup(PopupType.Confirm, ii("Do you really want to quit game and return to Windows?", "Opravdu si přejete ukončit hru a vrátit se do Windows?"), imgIconStreamstep,
                                                        "QUIT", "QUIT", "Ano", "Ne"));
                            break;

                        case MenuButtons.ReturnToMenu:
                            NewPopup(new Popup(PopupType.Confirm, ii("Do you really want to return to main menu? (your progress won't be saved)",
                                                        "Opravdu si přejete se vrátit do hlavní nabídky? (vaše pozice nebude uložena)"), imgIconStreamstep,
                                                        "RETURNTOMENU", "RETURNTOMENU", "Ano", "Ne"));
                            break;

                        case MenuButtons.SaveGame:
                            NewPopup(Popup.CreateSaveLoadDialog(true));
                            break;

                        case MenuButtons.LoadGame:
                            NewPopup(Popup.CreateSaveLoadDialog(false));
                            break;

                        case MenuButtons.Options:
                            NewPopup(Popup.CreateOptions());
                            break;

                        case MenuButtons.CharacterTab:
                            PlayerMenuTabSelected = PlayerMenuTab.Character;
                            break;

                        case MenuButtons.InventoryTab:
                            PlayerMenuTabSelected = PlayerMenuTab.Inventory;
                            break;

                        case MenuButtons.QuestTab:
                            PlayerMenuTabSelected = PlayerMenuTab.Quests;
                            break;

                        case MenuButtons.LevelUp:
                            LevelUp();
                            break;

                        case MenuButtons.SaveSlot:
                            // SlotSelected of -1 means no slot is chosen and the click does
                            // nothing. The confirm popup copies IsSave and SlotSelected from the
                            // save/load dialog so it carries both the direction and the slot.
                            if (ActivePopup.SlotSelected != -1)
                            {
                                Popup ret = Popup.CreateConfirm(
                                    (ActivePopup.IsSave) ? ii("Do you really want to save to this slot?", "Opravdu chcete hru uložit do této pozice?") :
                                    ii("Do you really want to load a game?", "Opravdu chcete náhrat hru?"), imgIconTemple,
                                    "SAVEORLOAD", "SAVEORLOAD", ii("Yes", "Ano"), ii("No", "Ne"));
                                ret.IsSave = ActivePopup.IsSave;
                                ret.SlotSelected = ActivePopup.SlotSelected;
                                NewPopup(ret);
                            }
                            break;

                        case MenuButtons.VideoSlider:
                            // The slider value is truncated to an int level; e.g. 1.7 becomes 1.
                            globalSettings.VideoLevel = (int)MouseOverSlide;
                            Save(settingsFilename, globalSettings);
                            break;

                        case MenuButtons.VideoModeSlider:
                            // MouseOverSlide is used as an index into Resolutions; e.g. 2.0
                            // selects Resolutions[2]. The chosen width and height are stored,
                            // applied with SetResolution and saved.
                            globalSettings.PreferredWindowWidth = Resolutions[(int)MouseOverSlide].Width;
                            globalSettings.PreferredWindowHeight = Resolutions[(int)MouseOverSlide].Height;
                            SetResolution(globalSettings.PreferredWindowWidth, globalSettings.PreferredWindowHeight);
                            Save(settingsFilename, globalSettings);
                        break;

                        case MenuButtons.FullscreenMode:
                            // As with Alt+Enter, the stored flag is the opposite of the current
                            // mode, read before the toggle; here the settings are also saved.
                            globalSettings.FullScreen = !graphics.IsFullScreen;
                            graphics.ToggleFullScreen();
                            Save(settingsFilename, globalSettings);
                            break;

                        case MenuButtons.HF2:
                            // In a popup HF2 acts as a slider whose value is cast straight to the
                            // HlaskyFrequencies enum.
                            globalSettings.HlaskyFrequency = (HlaskyFrequencies)(int)MouseOverSlide;
                            Save(settingsFilename, globalSettings);
                            break;

                        case MenuButtons.SendFeedback:
                            // Newlines are replaced by the marker .ENTER. before sending. The text
                            // goes to the SubmittableFeedbackText field and SendFeedback runs on
                            // its own thread so this loop does not wait; the editor is cleared and
                            // the popup closed at once.
                            SubmittableFeedbackText = FeedbackText.Replace(Environment.NewLine, ".ENTER.");
                            FeedbackText = "";
                            Thread feedbackThread = new Thread(SendFeedback);
                            feedbackThread.Start();
                            CancelActivePopup(false);
                            Overhead(ii("Thank you.", "Děkujeme."), Color.White);
                            break;
                    }

                    // The click sound plays for any hovered button, including sliders, slots and
                    // tabs, not only the cases listed above.
                    if (MouseOverButton != MenuButtons.None)
                        PlaySFX(soundClick);

                    // In the inventory tab, clicking a consumable removes one from the inventory,
                    // recalculates it and then applies the item's effect; clicks on other items do
                    // nothing here.
                    if (ActivePopup != null && ActivePopup.Type == PopupType.PlayerMenu && PlayerMenuTabSelected == PlayerMenuTab.Inventory)
                    {
                        if (selectedItemNum != null && selectedItemNum.Item.Consumable)
                        {
                            Player.Inventory.RemoveOne(selectedItemNum.Item);
                            Player.Inventory.Recalc();
                            ConsumeItem(selectedItemNum.Item);
                        }
                    }

                    if (ActivePopup != null && ActivePopup.Type == PopupType.PlayerMenu && PlayerMenuTabSelected == PlayerMenuTab.Character)
                    {
                        if (selectedSkill != Skill.None)
                        {
                            // Raising a skill costs the new level in growth points and needs more
                            // points than the current level. E.g. level 2 with 5 points: 5 > 2,
                            // level becomes 3, points 5 - 3 = 2. The Health skill also adds 1 to
                            // both MaxHP and HP.
                            if (Player.GrowthPoints > Player.SkillLevels[selectedSkill])
                            {
                                PlaySFX(soundClick);
                                Player.SkillLevels[selectedSkill]++;
                                Player.GrowthPoints -= Player.SkillLevels[selectedSkill];
                                if (selectedSkill == Skill.Health)
                                {
                                    Player.MaxHP += 1;
                                    Player.HP += 1;
                                }
                            }
                            else
                            {
                                Overhead(ii("You don't have enough growth points.", "Nemáte dostatek bodů růstu."), Color.Red);
                            }
                        }
                    }

                    if (ActivePopup != null && ActivePopup.Type == PopupType.Trade)
                    {
                        // Both inventories are recalculated before the selection is read, and
                        // again after a direct trade, so the lists shown match the item counts.
                        Player.Inventory.Recalc();
                        ActivePopup.MerchantInventory.Recalc();
                        if (selectedInventory != null && selectedItemNum != null)
                        {
                            // Selling from the player's inventory: quest items are refused. The
                            // price is Cost times MERCHANT_BUY_FOR_PRICE_TIMES, truncated to int;
                            // e.g. cost 10 with a factor of 0.5 gives 5.
                            if (selectedInventory == Player.Inventory)
                            {
                                if (selectedItemNum.Item.QuestItem)
                                {
                                    Overhead(ii("You cannot sell quest items.", "Nemůžete prodat úkolové předměty."), Color.Red);
                                }
                                else
                                {
                                    // With ConfirmEveryPurchase on, no items or gold move in this
                                    // branch; it only opens a Confirm popup tagged
                                    // CONFIRMTRADE/SALE that holds the item and the merchant
                                    // inventory.
                                    if (globalSettings.ConfirmEveryPurchase)
                                    {
                                        int saleAmount = (int)(selectedItemNum.Item.Cost * MERCHANT_BUY_FOR_PRICE_TIMES);
                                        Popup ret = new Popup(PopupType.Confirm,
                                            ii("Do you really want to sell " + selectedItemNum.Item.DisplayName + " for " + saleAmount + "?",
                                            "Opravdu chcete prodat předmět " + selectedItemNum.Item.DisplayName + " za " + saleAmount + "?"), Texture2DFromTexture2DID(selectedItemNum.Item.Icon),
                                            "CONFIRMTRADE", "SALE", ii("Yes", "Ano"), ii("No", "Ne"));
                                        ret.Item = selectedItemNum.Item;
                                        ret.SellerInventory = ActivePopup.MerchantInventory;
                                        NewPopup(ret);
                                    }
                                    else
                                    {
                                        // A direct sale removes one item from the player, adds it
                                        // straight to the merchant's Items list and grants the
                                        // gold, then recalculates both lists.
                                        Player.Inventory.RemoveOne(selectedItemNum.Item);
                                        ActivePopup.MerchantInventory.Items.Add(selectedItemNum.Item);
                                        GrantPlayerGold((int)(selectedItemNum.Item.Cost * MERCHANT_BUY_FOR_PRICE_TIMES));
                                        Player.Inventory.Recalc();
                                        ActivePopup.MerchantInventory.Recalc();
                                    }
                                }
                            }
                            // Buying: the price uses MERCHANT_SELL_FOR_PRICE_TIMES and needs Gold
                            // of at least that amount; e.g. 20 gold buys a 20-gold item and leaves
                            // 0.
                            if (selectedInventory == ActivePopup.MerchantInventory)
                            {
                                Int32 amount = (int)(selectedItemNum.Item.Cost * MERCHANT_SELL_FOR_PRICE_TIMES);
                                if (Player.Gold >= amount)
                                {
                                    if (globalSettings.ConfirmEveryPurchase)
                                    {
                                        Popup ret = new Popup(PopupType.Confirm,
                                          ii("Do you really want to purchase " + selectedItemNum.Item.DisplayName + " for " + amount + "?",
                                          "Opravdu si chcete koupit " + selectedItemNum.Item.DisplayName + " za " + amount + "?"), Texture2DFromTexture2DID(selectedItemNum.Item.Icon),
                                          "CONFIRMTRADE", "PURCHASE", ii("Yes", "Ano"), ii("No", "Ne"));
                                        ret.Item = selectedItemNum.Item;
                                        ret.SellerInventory = ActivePopup.MerchantInventory;
                                        NewPopup(ret);
                                    }
                                    else
                                    {
                                        // A direct purchase takes one item from the merchant,
                                        // grants it to the player, deducts the gold and plays the
                                        // coin sound.
                                        ActivePopup.MerchantInventory.RemoveOne(selectedItemNum.Item);
                                        GrantPlayerItem(selectedItemNum.Item);
                                        Player.Gold -= amount;
                                        PlaySFX(soundCoin);
                                        Player.Inventory.Recalc();
                                        ActivePopup.MerchantInventory.Recalc();
                                    }
                                }
                                else { Overhead(ii("You don't have enough gold.", "Nemáte dostatek peněz."), Color.Red); }
                            }
                            mouseLeftJustClicked = false;
                        }
                    }
                }


                // Tab closes any active popup and clears a dialogue the same way Escape does;
                // clicked_Tab keeps this Tab from also toggling the player menu.
                if (clicked(Keys.Tab))
                {
                    if (CurrentDialogue != null && ActivePopup.Type == PopupType.Dialogue)
                        CurrentDialogue = null;
                    CancelActivePopup(false);
                    clicked_Tab = true;
                }
            }

            if (CurrentScreen == Screen.Level)
            {
                // Offered once: when the last second had under 30 frames, no tutorial tip is still
                // showing and quality is above the lowest level, a hint about End is shown and
                // QualityChangeOffered keeps it from repeating.
                if (!QualityChangeOffered && LastFPS < 30 && TutorialTipEndsAt < DateTime.Now)
                {
                    if (globalSettings.VideoLevel > VIDEOLEVEL_LOW)
                    {
                        QualityChangeOffered = true;
                        TutorialShowHelp(ii("[End] Lower video quality and thereby increase the game speed", "[End] Snížit video kvalitu a tím zrychlit hru"));
                    }
                }

                // The trading window is separate from the Trade popup and handles its own clicks.
                // Here a trade happens at once, with no confirmation path, and both inventories
                // are recalculated after any selected item is handled.
                if (TradingWindowOpen && !IsOptionsDisplayed)
                {
                    if (mouseLeftJustClicked)
                    {
                        // ReturnToGame closes the window and recentres the mouse with no rotation,
                        // so closing does not turn the view by the cursor's offset.
                        if (MouseOverButton == MenuButtons.ReturnToGame)
                        {
                            TradingWindowOpen = false;
                            mouseLeftJustClicked = false;
                            ResetMouseToCenterAndNoRotation();
                        }


                        if (selectedInventory != null && selectedItemNum != null)
                        {

                            if (selectedInventory == Player.Inventory)
                            {
                                if (selectedItemNum.Item.QuestItem)
                                {
                                    Overhead("You cannot sell quest items.", Color.Red);
                                }
                                else
                                {
                                    // A sale here moves the item into SellerInventory.Items and
                                    // grants gold at the buy factor, as the popup trade does.
                                    Player.Inventory.RemoveOne(selectedItemNum.Item);
                                    SellerInventory.Items.Add(selectedItemNum.Item);
                                    GrantPlayerGold((int)(selectedItemNum.Item.Cost * MERCHANT_BUY_FOR_PRICE_TIMES));
                                }
                            }
                            if (selectedInventory == SellerInventory)
                            {
                                // Purchase price and gold check match the Trade popup; with too
                                // little gold only a red message appears.
                                Int32 amount = (int)(selectedItemNum.Item.Cost * MERCHANT_SELL_FOR_PRICE_TIMES);
                                if (Player.Gold >= amount)
                                {
                                    SellerInventory.RemoveOne(selectedItemNum.Item);
                                    GrantPlayerItem(selectedItemNum.Item);
                                    Player.Gold -= amount;
                                    PlaySFX(soundCoin);
                                }
                                else { Overhead("You don't have enough gold.", Color.Red); }
                            }
                            Player.Inventory.Recalc();
                            SellerInventory.Recalc();
                            mouseLeftJustClicked = false;
                        }
                    }
                    // Tab closes the trading window and sets clicked_Tab so the player menu does
                    // not open in the same frame.
                    if (clicked(Keys.Tab))
                    {
                        TradingWindowOpen = false;
                        clicked_Tab = true;
                        ResetMouseToCenterAndNoRotation();
                    }
                }

                // TAB CALLS PLAYERMENU
                if (clicked(Keys.Tab) && !clicked_Tab && CurrentDialogue == null)
                {
                    // Tab is ignored during dialogue. If the player has enough XP for a new level
                    // and the menu is closed, it opens on the Character tab where leveling is
                    // done.
                    if (Player.XP >= Player.NewLevelXP && !PlayerMenuDisplayed)
                        PlayerMenuTabSelected = PlayerMenuTab.Character;

                    TogglePlayerMenu();
                }

                if (CurrentScreen == Screen.Level)
                {
                    // PeriodicLevelUpdates runs at most once per PeriodicLevelUpdatesOncePer; the
                    // next time is counted from now, so missed intervals are not made up in a
                    // burst.
                    if (NextPeriodicLevelUpdate < DateTime.Now)
                    {
                        NextPeriodicLevelUpdate = DateTime.Now + PeriodicLevelUpdatesOncePer;
                        PeriodicLevelUpdates();
                    }

                    // MOVEMENT
                    if (ActivePopup == null && !IsOptionsDisplayed && !PlayerMenuDisplayed && CurrentDialogue == null && !TradingWindowOpen)
                    {
                        // Movement, combat, monster AI and doors run only with no popup, options,
                        // player menu, dialogue or trading window; during an ending they keep
                        // running until EndingProcess reaches 1.
                        if (!EndingInProgress || (EndingProcess < 1.0f))
                        {

                            // MOUSE ROTATION
                            int mouseXDistance = newMs.X - (SCREENWIDTH / 2);
                            // The cursor is recentred every frame by the mouselock block, so its
                            // distance from the centre is this frame's movement. Adding 0.1 keeps
                            // turning at sensitivity 0; e.g. sensitivity 0.5 and 16 px right
                            // lowers Rotation by 16 × 0.6 / 160 = 0.06.
                            int mouseYDistance = newMs.Y - (SCREENHEIGHT / 2);
                            Player.Rotation -= mouseXDistance * (globalSettings.Sensitivity + 0.1f) / 160;
                            Player.YAngle += mouseYDistance * (globalSettings.Sensitivity + 0.1f) / 160;
                            // Pitch is clamped to ±1.1 radians (about 63 degrees) after mouse
                            // input.
                            if (Player.YAngle >= 1.1f)
                                Player.YAngle = 1.1f;
                            if (Player.YAngle <= -1.1f)
                                Player.YAngle = -1.1f;

                            // Heading is (sin Rotation, cos Rotation), so Rotation 0 faces +Y; the
                            // vector is already unit length before Normalize.
                            Player.Heading = new Vector2((float)Math.Sin(Player.Rotation), (float)Math.Cos(Player.Rotation));
                            Player.Heading.Normalize();

                            // MOVEMENT
                            Vector2 diff = Vector2.Zero;

                            // WEAPON SWITCH
                            if (clicked(Keys.PageDown)) { Player.NextWeapon(); }
                            if (clicked(Keys.PageUp)) { Player.PreviousWeapon(); }

                            // zrychleni is the speed cap for this frame: MaxVitesse walking,
                            // MaxRunVitesse while either Shift is held.
                            float zrychleni = Player.MaxVitesse;
                            if (newKs.IsKeyDown(Keys.LeftShift) || newKs.IsKeyDown(Keys.RightShift))
                            {
                                zrychleni = Player.MaxRunVitesse;
                            }

                            if (newKs.IsKeyDown(Keys.W))
                            {
                                // Each held movement key adds acceleration once, so two keys speed
                                // up twice as fast. Speed is kept between MinVitesse and the cap,
                                // so the first frame of a press jumps straight to at least
                                // MinVitesse.
                                Player.Vitesse = Math.Min(zrychleni, Math.Max(Player.MinVitesse, Player.Vitesse + Player.VitesseAcceleration * elapsed));
                                diff += Player.Heading;
                            }
                            if (newKs.IsKeyDown(Keys.S))
                            {
                                Player.Vitesse = Math.Min(zrychleni, Math.Max(Player.MinVitesse, Player.Vitesse + Player.VitesseAcceleration * elapsed));
                                diff -= Player.Heading;
                            }
                            if (newKs.IsKeyDown(Keys.A))
                            {
                                Player.Vitesse = Math.Min(zrychleni, Math.Max(Player.MinVitesse, Player.Vitesse + Player.VitesseAcceleration * elapsed));
                                // Strafe directions are the heading turned 90 degrees: (H.Y, -H.X)
                                // for A and (-H.Y, H.X) for D; e.g. heading (0, 1) gives A = (1,
                                // 0) and D = (-1, 0).
                                Vector2 leftDir = new Vector2(Player.Heading.Y, -Player.Heading.X);
                                diff += leftDir;
                            }
                            if (newKs.IsKeyDown(Keys.D))
                            {
                                Player.Vitesse = Math.Min(zrychleni, Math.Max(Player.MinVitesse, Player.Vitesse + Player.VitesseAcceleration * elapsed));
                                Vector2 rightDir = new Vector2(-Player.Heading.Y, Player.Heading.X);
                                diff += rightDir;
                            }

                            // Opposite keys cancel to zero and nothing moves. Normalizing first
                            // keeps diagonals no faster than straight moves; the step is then
                            // Vitesse × elapsed long.
                            if (diff != Vector2.Zero)
                            {
                                diff.Normalize();
                                diff *= Player.Vitesse * elapsed;

                                Vector2 newLocation = Player.Location + diff;

                                // Wall sliding: if the full step is blocked and NoClip is off, the
                                // X part alone is tried, then the Y part alone, and if both are
                                // blocked the player stays put. X is tried first, so it wins when
                                // both parts are free.
                                if (IsBlocked(newLocation, false, false, 0f, Player.Location) && !NoClip)
                                {
                                    Vector2 xSpeed = new Vector2(diff.X, 0);
                                    Vector2 ySpeed = new Vector2(0, diff.Y);

                                    Vector2 newLocationX = Player.Location + xSpeed;
                                    Vector2 newLocationY = Player.Location + ySpeed;

                                    bool blocked = IsBlocked(newLocationX, false, false, 0f, Player.Location);
                                    if (!blocked)
                                        diff = xSpeed;
                                    else
                                    {
                                        blocked = IsBlocked(newLocationY, false, false, 0f, Player.Location);
                                        if (!blocked)
                                            diff = ySpeed;
                                        else
                                            diff = Vector2.Zero;
                                    }
                                }
                                Player.Location += diff;
                            }

                            // Releasing all four keys sets speed to 0, so the next press starts
                            // again from MinVitesse.
                            if (newKs.IsKeyUp(Keys.W) && newKs.IsKeyUp(Keys.S) && newKs.IsKeyUp(Keys.A) && newKs.IsKeyUp(Keys.D))
                                Player.Vitesse = 0f;

                            // FRONT OF
                            bool frontBlocked = false;
                            // frontBlocked marks that the obstacle search along the view line is
                            // done; frontLocation does the same for the creature search. InFrontOf
                            // and InFrontOfCreature are cleared every frame and then refilled.
                            bool frontLocation = false;
                            InFrontOf = null;
                            InFrontOfCreature = null;
                            // 70 samples along the heading: obstacles are tested out to
                            // Player.Reach and monsters out to Player.MonsterReach; e.g. sample 35
                            // with Reach 2 lies 1 unit ahead. The loop stops early once both
                            // searches are done.
                            for (int i = 0; i < 70; i++)
                            {
                                float lookingAtX = Player.Location.X + Player.Heading.X * Player.Reach * i / 70;
                                float lookingAtY = Player.Location.Y + Player.Heading.Y * Player.Reach * i / 70;
                                int lookingAtXInt = (int)lookingAtX;
                                int lookingAtYInt = (int)lookingAtY;

                                float lookDistance = Player.MonsterReach * i / 70;

                                float shallMonsterLookX = Player.Location.X + Player.Heading.X * Player.MonsterReach * i / 70;
                                float shallMonsterLookY = Player.Location.Y + Player.Heading.Y * Player.MonsterReach * i / 70;
                                // Sight height is the player's ground altitude plus half
                                // PLAYER_CAMERA_HEIGHT, raised or lowered by tan(-YAngle) times
                                // the distance, so looking up tests points higher with distance.
                                float lookHeight = Player.BasicAltitude + PLAYER_CAMERA_HEIGHT / 2f + (float)Math.Tan(-Player.YAngle) * lookDistance;

                                foreach (Monster mnstr in Monsters)
                                {
                                    // A monster counts if the sample falls in a 1×1 square centred
                                    // on it; only the first match is kept because frontLocation
                                    // stops later tests.
                                    if (!frontLocation && IsInRectangle(shallMonsterLookX, shallMonsterLookY, mnstr.Location.X - 0.5f, mnstr.Location.Y - 0.5f, 1, 1))
                                    {
                                        InFrontOfCreature = mnstr;
                                        frontLocation = true;
                                        break;
                                    }
                                }

                                foreach (Obstacle obs in Obstacles)
                                {
                                    if (!frontBlocked && IsInRectangle(lookingAtX, lookingAtY, obs.Location.X, obs.Location.Y, obs.Size.X, obs.Size.Y))
                                    {
                                        InFrontOf = obs;
                                        frontBlocked = true;
                                        break;
                                    }
                                }

                                // Map.Exists guards the cell index; a blocking map cell ends the
                                // obstacle search, so nothing behind a wall is picked.
                                if (Map.Exists(lookingAtXInt, lookingAtYInt) && Map.Policka[lookingAtXInt, lookingAtYInt].Blocking)
                                    frontBlocked = true;

                                // Geometry blocking the sample at sight height ends the creature
                                // search, so monsters behind walls are not targeted.
                                if (IsBlocked(new Vector2(shallMonsterLookX, shallMonsterLookY), false, true, lookHeight))
                                    frontLocation = true;

                                if (frontLocation && frontBlocked)
                                    break;
                            }

                            // KLÁVESA E/MEZERA - INTERAKCE
                            if (TextIsDisplayed && clicked(Keys.Space))
                            {
                                // If a text is shown, Space only closes it and no interaction
                                // happens in that frame.
                                TextIsDisplayed = false;
                            }
                            else if (clicked(Keys.Space))
                            {
                                // Obstacles are used only when no friendly creature is in front,
                                // or when a dialogue is already running; each type is tested with
                                // its own if.
                                if (InFrontOfCreature == null || !InFrontOfCreature.Friendly || CurrentDialogue != null)
                                {
                                    if (InFrontOf != null)
                                    {
                                        // DOORS
                                        if (InFrontOf.Type == ObstacleType.Door)
                                        {
                                            // Locked doors ignore Space. Otherwise the door sound
                                            // plays and the Opening or Closing flag is set; the
                                            // obstacle loop below moves the door over later
                                            // frames.
                                            if (!InFrontOf.Locked)
                                            {
                                                PlaySFX(soundDoor);
                                                if (InFrontOf.Open)
                                                {
                                                    InFrontOf.Closing = true;
                                                    InFrontOf.Opening = false;
                                                }
                                                else
                                                {
                                                    InFrontOf.Closing = false;
                                                    InFrontOf.Opening = true;
                                                }
                                            }
                                        }
                                        // CHEST
                                        if (InFrontOf.Type == ObstacleType.Chest && InFrontOf.Locked)
                                        {
                                            // A locked chest with a riddle opens the riddle
                                            // dialogue; without one it is looted straight away.
                                            if (InFrontOf.ChestRiddle != null)
                                                OpenRiddleDialogue(InFrontOf.ChestRiddle, InFrontOf);
                                            else
                                                LootChest(InFrontOf);
                                        }
                                        // TEXT

                                        if (InFrontOf.Type == ObstacleType.TextDocument)
                                        {
                                            TextIsDisplayed = true;
                                            TextTextDisplayed = InFrontOf.TextDocument;
                                            TextCaptionDisplayed = InFrontOf.Name;
                                            PlaySFX(soundNotebook);
                                            // On level S0 reading the notebook sets the NOTEBOOK
                                            // variable and rechecks the door unlock; the recording
                                            // and ammo pickups below do the same with RECORDING
                                            // and AMMOTAKEN.
                                            if (CurrentLevel.ID == "S0")
                                            {
                                                CurrentLevel.Variables["NOTEBOOK"] = "1";
                                                S0_CheckDoorUnlock();
                                            }
                                        }

                                        //RADIO
                                        if (InFrontOf.Type == ObstacleType.Radio)
                                        {
                                            PlaySFX(soundMusicPlayer);
                                            // The radio toggles its voice: if it is already the
                                            // background voice its channel is stopped, otherwise
                                            // it becomes the background voice with a fresh start
                                            // time. If stop throws, BackgroundVoice keeps its
                                            // value because the null assignment comes after it.
                                            if (BackgroundVoice == InFrontOf.VoiceDocument)
                                            {
                                                try
                                                {
                                                    BackgroundVoice.FSound.Channel.stop();
                                                    BackgroundVoice = null;
                                                }
                                                catch { }
                                            }
                                            else
                                            {
                                                BackgroundVoice = InFrontOf.VoiceDocument;
                                                BackgroundVoice.VoiceStarted = DateTime.Now;
                                                PlayVoice(BackgroundVoice.FSound);
                                            }
                                            if (CurrentLevel.ID == "S0")
                                            {
                                                CurrentLevel.Variables["RECORDING"] = "1";
                                                S0_CheckDoorUnlock();
                                            }
                                        }
                                    if (InFrontOf.Type == ObstacleType.Corpse)
                                        {
                                            // The corpse is removed from Obstacles before looting;
                                            // InFrontOf still holds it, so its Inventory can be
                                            // read afterwards.
                                            Obstacles.Remove(InFrontOf);
                                            PlaySFX(soundCoin);
                                            LootBody(InFrontOf.Inventory);
                                        }
                                        // HOUSE
                                        if (InFrontOf.Type == ObstacleType.House)
                                        {
                                            InteractWithBuilding(InFrontOf);
                                        }
                                        // AMMO
                                        if (InFrontOf.Type == ObstacleType.Ammo)
                                        {
                                            // Ammo pickups add AMMOKIT_NUMBEROFAMMO, remove the
                                            // object, and clear InFrontOf because the object is
                                            // gone.
                                            Player.Ammo += AMMOKIT_NUMBEROFAMMO;
                                            Obstacles.Remove(InFrontOf);
                                            PlaySFX(soundAmmo);
                                            Overhead("náboje +" + AMMOKIT_NUMBEROFAMMO, Color.Lime);
                                            InFrontOf = null;
                                            if (CurrentLevel.ID == "S0")
                                            {
                                                CurrentLevel.Variables["AMMOTAKEN"] = "1";
                                                S0_CheckDoorUnlock();
                                            }
                                        }
                                }
                            }
                        }

                            // Firing tests the held button, not a click, so shots repeat while it
                            // is held, limited by WeaponCooldownExpires. With too little ammo only
                            // a voice line may play, when HlaskyFrequency is above Some_Level2.
                            if (newMs.LeftButton == ButtonState.Pressed && CurrentDialogue == null && Player.EquippedWeapon != null)
                            {
                                if (Player.Ammo < Player.EquippedWeapon.BulletsPerShot)
                                {
                                    if (globalSettings.HlaskyFrequency > HlaskyFrequencies.Some_Level2)
                                        PlayUnimportantSoundIfNoCurrent(voicebankOutOfAmmo[rgen.Next(0, voicebankOutOfAmmo.Count)]);
                                }
                                else
                                {
                                    if (Player.WeaponCooldownExpires < DateTime.Now)
                                    {
                                        // BulletsPerShot is taken once per trigger pull and the
                                        // cooldown is counted from now. The shotgun fires seven
                                        // projectiles with spread 7; other weapons fire one with
                                        // ROZPTYL_NONE, and one shot sound plays either way.
                                        Player.Ammo -= Player.EquippedWeapon.BulletsPerShot;

                                        Player.WeaponCooldownExpires = DateTime.Now + Player.EquippedWeapon.Cooldown;
                                        if (Player.EquippedWeapon.SpecialEffect == WeaponSpecialEffect.Shotgun)
                                        {
                                            PlaySFX(soundShot);
                                            PlayerFireProjectile(PROJECTILE_VITESSE, 7f);
                                            PlayerFireProjectile(PROJECTILE_VITESSE, 7f);
                                            PlayerFireProjectile(PROJECTILE_VITESSE, 7f);
                                            PlayerFireProjectile(PROJECTILE_VITESSE, 7f);
                                            PlayerFireProjectile(PROJECTILE_VITESSE, 7f);
                                            PlayerFireProjectile(PROJECTILE_VITESSE, 7f);
                                            PlayerFireProjectile(PROJECTILE_VITESSE, 7f);
                                        }
                                        else
                                        {
                                            PlaySFX(soundShot);
                                            PlayerFireProjectile(PROJECTILE_VITESSE, ROZPTYL_NONE);
                                        }
                                    }
                                }
                            }
                            // Charge refills at RECHARGE_SPEED per second and is capped at 1.
                            Player.Charge += RECHARGE_SPEED * elapsed;
                            if (Player.Charge > 1f)
                                Player.Charge = 1f;

                            // PROJECTILE SPEEDS
                            for (int i = Projectiles.Count - 1; i >= 0; i--)
                            {
                                // Projectiles are walked from the end so removing one does not
                                // skip the next. Each moves by its full Speed vector per tick, and
                                // its height drops by sin(YAngle) × PROJECTILE_VITESSE.
                                Projectile a = Projectiles[i];
                                a.Location += a.Speed;
                                a.Y -= (float)Math.Sin(a.YAngle) * PROJECTILE_VITESSE;
                                // A projectile that hits geometry at its height is removed and
                                // skips the hit tests.
                                if (IsBlocked(a.Location, false, true, a.Y))
                                {
                                    Projectiles.Remove(a);
                                    continue;
                                }
                                // COLLIDE WITH MONSTER
                                for (int j = Monsters.Count - 1; j >= 0; j--)
                                {
                                    // Only player projectiles (not Enemy) hurt non-friendly
                                    // monsters. A hit removes the projectile, deals Damage, alerts
                                    // that monster and nearby ones, and the break makes one
                                    // projectile hit one monster.
                                    if (IsInAgent(a.Location, a.Y, Monsters[j]) && !a.Enemy && !Monsters[j].Friendly)
                                    {
                                        Projectiles.Remove(a);
                                        Monsters[j].HP -= a.Damage;
                                        Monsters[j].Alert = true;
                                        AlertNearbies(Monsters[j]);
                                        if (globalSettings.HlaskyFrequency > HlaskyFrequencies.None_Level1)
                                            PlayUnimportantSoundIfNoCurrent(voicebankHit[rgen.Next(0, voicebankHit.Count)]);
                                        break;
                                    }
                                }
                                if (a.Enemy)
                                {
                                    // Enemy projectiles hurt only the player; LastPlayerDamageOn
                                    // is reset, which delays regeneration.
                                    if (IsInAgent(a.Location, a.Y, Player))
                                    {
                                        Projectiles.Remove(a);
                                        Player.HP -= a.Damage;
                                        if (globalSettings.HlaskyFrequency > HlaskyFrequencies.None_Level1)
                                            PlayUnimportantSoundIfNoCurrent(voicebankDoh[rgen.Next(0, voicebankDoh.Count)]);
                                        LastPlayerDamageOn = DateTime.Now;
                                    }
                                }
                            }

                            // MONSTER MOVEMENTS
                            for (int i = Monsters.Count - 1; i >= 0; i--)
                            {
                                // Monsters at HP 0 or below are passed to EnemyKilled and skip the
                                // rest of their update.
                                Monster monster = Monsters[i];

                                if (monster.HP <= 0)
                                {
                                    EnemyKilled(monster);
                                    continue;
                                }

                                Vector2 toPlayer = Player.Location - monster.Location;
                                // Unalerted monsters within Sight test line of sight; squared
                                // lengths are compared to avoid a square root.
                                if (!monster.Alert && toPlayer.LengthSquared() <= monster.Sight * monster.Sight)
                                {
                                    // Has Line Of Sight?

                                    float losLength = monster.Sight;
                                    // The ray step is toPlayer / Sight and runs about Sight steps,
                                    // so it always ends at the player. E.g. Sight 10 and distance
                                    // 5 gives 10 steps of 0.5, while the height moves from the
                                    // monster's mid-height to the player's at the same rate.
                                    Vector2 losDelta = toPlayer / losLength;
                                    Vector2 losLocation = monster.Location;

                                    float losHeightDist = (Player.BasicAltitude + Player.Height / 2f) - (monster.BasicAltitude + monster.Height / 2f);
                                    float losHeightStep = losHeightDist / losLength;
                                    float losHeightPos = monster.BasicAltitude + monster.Height / 2f;

                                    for (int los = 0; los < losLength; los++)
                                    {
                                        losLocation.X += losDelta.X;
                                        losLocation.Y += losDelta.Y;

                                        losHeightPos += losHeightStep;

                                        // Geometry blocking the ray first means no sighting this
                                        // frame; reaching the player alerts the monster and its
                                        // neighbours.
                                        if (IsBlocked(losLocation, false, true, losHeightPos))
                                            break;

                                        if (IsInAgent(losLocation, losHeightPos, Player))
                                        {
                                            monster.Alert = true;
                                            AlertNearbies(monster);
                                            break;
                                        }
                                    }
                                }
                                if (monster.Ranged)
                                {
                                    // Ranged monsters pick a new drift every 2 seconds: one chance
                                    // in three (rgen.Next(0, 3) == 0) to stand still, otherwise a
                                    // random direction scaled to MONSTER_VITESSE.
                                    if (monster.RangedChangeVectorWhen < DateTime.Now)
                                    {
                                        monster.RangedChangeVectorWhen = DateTime.Now.AddSeconds(2);

                                        if (rgen.Next(0, 3) == 0)
                                        {
                                            monster.CurrentSpeed = Vector2.Zero;
                                        }
                                        else
                                        {
                                            monster.CurrentSpeed = new Vector2((float)rgen.NextDouble() - 0.5f, (float)rgen.NextDouble() - 0.5f);
                                            monster.CurrentSpeed.Normalize();
                                            monster.CurrentSpeed *= MONSTER_VITESSE;
                                        }
                                    }
                                }

                                // Move towards the Player
                                if (monster.Alert && !monster.Friendly)
                                {
                                    // Alerted hostile monsters move: ranged ones along their
                                    // drift, melee ones straight at the player at MONSTER_VITESSE,
                                    // both scaled by elapsed.
                                    Vector2 step = Vector2.Zero;
                                    if (monster.Ranged)
                                        step = monster.CurrentSpeed;
                                    else
                                    {
                                        step = toPlayer;
                                        step.Normalize();
                                        step *= MONSTER_VITESSE;
                                    }

                                    step *= elapsed;

                                    // Monsters stop approaching within
                                    // MONSTER_MINDISTANCE_TO_PLAYER. A jitter of up to ±0.01 per
                                    // axis is added, and blocked moves slide like the player's,
                                    // with X tried before Y.
                                    if (toPlayer.LengthSquared() > MONSTER_MINDISTANCE_TO_PLAYER * MONSTER_MINDISTANCE_TO_PLAYER)
                                    {
                                        Vector2 newTest = step + new Vector2((((float)rgen.NextDouble() - 0.5f) * 0.02f), 0.02f * ((float)rgen.NextDouble() - 0.5f));
                                        Vector2 newLocation = monster.Location + newTest;
                                        if (!IsBlocked(newLocation, true, false, 0f, monster.Location))
                                            monster.Location = newLocation;
                                        else
                                        {
                                            Vector2 xSpeed = new Vector2(newTest.X, 0);
                                            Vector2 ySpeed = new Vector2(0, newTest.Y);

                                            Vector2 newLocationX = monster.Location + xSpeed;
                                            Vector2 newLocationY = monster.Location + ySpeed;

                                            bool blocked = IsBlocked(newLocationX, true, false, 0f, monster.Location);
                                            if (!blocked)
                                                newTest = xSpeed;
                                            else
                                            {
                                                blocked = IsBlocked(newLocationY, true, false, 0f, monster.Location);
                                                if (!blocked)
                                                    newTest = ySpeed;
                                                else
                                                {
                                                    newTest = Vector2.Zero;
                                                    // A ranged monster that cannot move either way gets
                                                    // RangedChangeVectorWhen set to now, so it picks a
                                                    // new direction next frame.
                                                    if (monster.Ranged)
                                                        monster.RangedChangeVectorWhen = DateTime.Now;
                                                }
                                            }


                                            monster.Location += newTest;
                                        }
                                    }
                                }

                                // FIRE CAPABILITY
                                if (monster.Charge >= FIRE_CHARGE)
                                {
                                    // Range enemy
                                    if (monster.Ranged)
                                    {
                                        // Ranged monsters fire only when alerted; charge drops by
                                        // FIRE_CHARGE plus a random 0 to 1, which spaces shots
                                        // unevenly.
                                        if (monster.Alert)
                                        {
                                            PlaySFX(soundShot, 0.05f);
                                            monster.Charge -= FIRE_CHARGE + (float)rgen.NextDouble();
                                            MonsterFireProjectile(monster);
                                        }
                                    }
                                    else if (!monster.Friendly) // Melee enemy
                                    {
                                        // Melee hits land only within sqrt(3) ≈ 1.73 units
                                        // (squared distance under 3) and deal the monster's
                                        // Strength.
                                        if (toPlayer.LengthSquared() < 3)
                                        {
                                            monster.Charge -= FIRE_CHARGE;
                                            Player.HP -= monster.Strength;
                                            if (globalSettings.HlaskyFrequency > HlaskyFrequencies.None_Level1)
                                                PlayUnimportantSoundIfNoCurrent(voicebankDoh[rgen.Next(0, voicebankDoh.Count)]);
                                            LastPlayerDamageOn = DateTime.Now;
                                        }
                                    }
                                }

                                // Every monster faces the player each frame, alerted or not;
                                // charge refills at MONSTER_RECHARGE_SPEED per second, capped at
                                // FIRE_CHARGE.
                                toPlayer.Normalize();
                                monster.Heading = toPlayer;
                                monster.Charge += MONSTER_RECHARGE_SPEED * elapsed;
                                if (monster.Charge >= FIRE_CHARGE)
                                    monster.Charge = FIRE_CHARGE;
                            }

                            // Monsters YPos
                            foreach (Monster mnstr in Monsters)
                            {
                                // Altitude is blended from the cell's four corner heights. E.g. at
                                // (3.25, 7.5), sX 0.25 and sY 0.5 give weights TL 0.375, TR 0.125,
                                // BL 0.375 and BR 0.125; outside the map it is 0.
                                int cellX = (int)mnstr.Location.X;
                                int cellY = (int)mnstr.Location.Y;
                                float sX = mnstr.Location.X - cellX;
                                float sY = mnstr.Location.Y - cellY;
                                if (Map.Exists(cellX, cellY))
                                {
                                    Policko pl = Map.Policka[cellX, cellY];
                                    mnstr.BasicAltitude = (1 - sX) * (1 - sY) * pl.TopLeftZ + sX * (1 - sY) * pl.TopRightZ + (1 - sX) * sY * pl.BottomLeftZ + sX * sY * pl.BottomRightZ;
                                }
                                else
                                    mnstr.BasicAltitude = 0;
                            }


                            // PLAYER Z SETTING
                            int cellXPlayer = (int)Player.Location.X;
                            // The player's altitude uses the same four-corner blend; it feeds the
                            // sight height and the monsters' line-of-sight height.
                            int cellYPlayer = (int)Player.Location.Y;
                            float sXPlayer = Player.Location.X - cellXPlayer;
                            float sYPlayer = Player.Location.Y - cellYPlayer;
                            if (Map.Exists(cellXPlayer, cellYPlayer))
                            {
                                Policko pl = Map.Policka[cellXPlayer, cellYPlayer];
                                Player.BasicAltitude = (1 - sXPlayer) * (1 - sYPlayer) * pl.TopLeftZ + sXPlayer * (1 - sYPlayer) * pl.TopRightZ + (1 - sXPlayer) * sYPlayer * pl.BottomLeftZ + sXPlayer * sYPlayer * pl.BottomRightZ;
                            }
                            else
                                Player.BasicAltitude = 0;

                            // PLAYER DEATH
                            if (Player.HP <= 0 && DeathPossible && !EndingInProgress)
                            {
                                // Death does not end the game: HP is restored to half of MaxHP and
                                // the player is moved to the death environment, and only when
                                // DeathPossible is set and no ending is running.
                                PlaySFX(soundDefeat);
                                Player.HP = Player.MaxHP / 2f;
                                if (globalSettings.HlaskyFrequency > HlaskyFrequencies.Some_Level2)
                                    PlaySoundEvenOverCurrent(voicebankDeath[rgen.Next(0, voicebankDeath.Count)]);
                                Sync_TransferToEnvironment("Streamstep", "death");
                            }

                            // PLAYER REGENERATION
                            if (Player.HP < Player.MaxHP && LastPlayerDamageOn.AddSeconds(REGENERATION_DELAY) < DateTime.Now)
                                Player.HP += REGENERATION_RATE * elapsed;
                            // After REGENERATION_DELAY seconds without damage, HP rises by
                            // REGENERATION_RATE per second; this clamp keeps HP at or below MaxHP
                            // from any source.
                            if (Player.HP > Player.MaxHP)
                                Player.HP = Player.MaxHP;

                            // OBSTACLES EFFECTS
                            if (HoverUp)
                                HoverPhase += 0.005f;
                            else
                                HoverPhase -= 0.005f;

                            // HoverPhase moves 0.005 per tick between HoverMinimum and
                            // HoverMaximum, turning around at each bound.
                            if (HoverPhase >= HoverMaximum)
                                HoverUp = false;
                            if (HoverPhase <= HoverMinimum)
                                HoverUp = true;

                            // For doors ClosingPhase 1 is fully closed and 0.05 fully open,
                            // changing at DOORCLOSESPEED per second. Every obstacle's Location is
                            // then recomputed from ClosedLocation, shifted by (1 - ClosingPhase) ×
                            // size along -X when Rotation < 0.5, else along -Y; e.g. phase 0.05
                            // and Size.X 2 gives 1.9.
                            foreach (Obstacle obst in Obstacles)
                            {
                                // Doors
                                if (obst.Opening)
                                {
                                    obst.ClosingPhase -= DOORCLOSESPEED * elapsed;
                                    if (obst.ClosingPhase <= 0.05f)
                                    {
                                        obst.ClosingPhase = 0.05f;
                                        obst.Open = true;
                                        obst.Opening = false;

                                    }
                                }
                                if (obst.Closing)
                                {
                                    obst.ClosingPhase += DOORCLOSESPEED * elapsed;
                                    if (obst.ClosingPhase >= 1f)
                                    {
                                        obst.ClosingPhase = 1f;
                                        obst.Closing = false;
                                        obst.Open = false;
                                    }
                                }

                                if (obst.Rotation < 0.5f)
                                    obst.Location = new Vector2(obst.ClosedLocation.X - (1 - obst.ClosingPhase) * obst.Size.X, obst.ClosedLocation.Y);
                                else
                                    obst.Location = new Vector2(obst.ClosedLocation.X, obst.ClosedLocation.Y - (1 - obst.ClosingPhase) * obst.Size.Y);
                            }
                        }
                    }

                    // VOICE FROM THE QUEUE
                    if (CurrentVoice == null && VoiceQueue.Count > 0)
                    {
                        // Voices queue first-in first-out; the next one starts only when no voice
                        // is current, and its start time is kept for subtitle timing.
                        VoiceDoc first = VoiceQueue[0];
                        VoiceQueue.RemoveAt(0);
                        CurrentVoice = first;
                        PlayVoice(first.FSound);
                        first.VoiceStarted = DateTime.Now;
                    }

                    // SUBTITLES
                    CurrentSubtitle = "";
                    // The subtitle is reset every frame; during a dialogue the last line stays
                    // shown between voices.
                    if (CurrentDialogue != null)
                    {
                        CurrentSubtitle = LastSubtitle;
                    }
                    if (CurrentVoice != null)
                    {
                        // A subtitle shows once StartAt has passed and until EndAt, where an EndAt
                        // of zero never ends; when several match, the later one in the list wins.
                        // A stopped channel clears CurrentVoice so the queue can move on.
                        if (CurrentVoice.FSound.Channel != null && CurrentVoice.FSound.IsPlaying)
                        {
                            foreach (Subtitle subtitle in CurrentVoice.Subtitles)
                            {
                                TimeSpan interval = DateTime.Now - CurrentVoice.VoiceStarted;
                                if (subtitle.StartAt < interval)
                                {
                                    if (subtitle.EndAt == TimeSpan.Zero || subtitle.EndAt > interval)
                                    {
                                        CurrentSubtitle = subtitle.Speaker.ToUpper() + ": " + subtitle.Line;
                                        LastSubtitle = CurrentSubtitle;
                                    }
                                }
                            }
                        }
                        else
                            CurrentVoice = null;
                    }

                    // Update3D runs after this frame's movement, altitude and door updates on the
                    // level.
                    Update3D();
                }
            }


            // MOUSELOCK
            if (CurrentScreen == Screen.Level && ActivePopup == null && !IsOptionsDisplayed && CurrentDialogue == null && !TradingWindowOpen && !PlayerMenuDisplayed)
            {
                // While playing, the cursor is hidden and put back at screen centre, which the
                // mouse-look distance depends on. It is moved only while the window is active; in
                // menus, popups or a finished ending the cursor is shown.
                if (!EndingInProgress || EndingProcess < 1f)
                {
                    IsMouseVisible = false;
                    if (IsActive)
                        Mouse.SetPosition(SCREENWIDTH / 2, SCREENHEIGHT / 2);
                }
                else
                {
                    IsMouseVisible = true;
                }
            }
            else
            {
                IsMouseVisible = true;
            }

            // SCREEN UPDATE
            switch (CurrentScreen)
            {
                case Screen.Splash:
                    // Escape on the splash sets the next splash change to now and alpha to 0.
                    if (newKs.IsKeyUp(Keys.Escape) && oldKs.IsKeyDown(Keys.Escape))
                    {
                        SplashNextChangeOn = DateTime.Now;
                        SplashAlpha = 0.00f;
                    }
                    break;

                case Screen.Menu:
                    // Menu buttons react only with no popup. Starting, credits and returning set
                    // TargetScreen and SplashDescending instead of switching screens at once;
                    // unlisted buttons give no click sound.
                    if (mouseLeftJustClicked && ActivePopup == null)
                    {
                        bool clickSound = true;
                        switch (MouseOverButton)
                        {
                            case MenuButtons.StartNewGame:
                                SplashAscending = false; SplashDescending = true; TargetScreen = Screen.LoadingGame;
                                break;
                            case MenuButtons.Credits:
                                SplashAscending = false; SplashDescending = true; TargetScreen = Screen.Credits;
                                break;
                            case MenuButtons.LoadGame:
                                NewPopup(Popup.CreateSaveLoadDialog(false));
                                break;
                            case MenuButtons.Options:
                                NewPopup(Popup.CreateOptions());
                                break;
                            case MenuButtons.ExitToWindows:
                                NewPopup(new Popup(PopupType.Confirm, ii("Do you really want to quit?", "Opravdu chcete ukončit hru?"), imgIconStreamstep,
                                                        "QUIT", "QUIT", ii("Yes", "Ano"), ii("No", "Ne")));
                                break;
                            default:
                                clickSound = false;
                                break;
                        }
                        if (clickSound)
                            PlaySFX(soundClick);
                    }
                    break;
                case Screen.Credits:
                    // Any click, or Escape turned into a click above, returns from credits to the
                    // menu.
                    if (mouseLeftJustClicked)
                    {
                        SplashAscending = false; SplashDescending = true; TargetScreen = Screen.Menu;
                        PlaySFX(soundClick);
                    }
                    break;
                case Screen.LoadingGame:
                    // Continue clicked (and everything is ok)
                    if (mouseLeftJustClicked || newKs.GetPressedKeys().Length > 0 || BriefingJumpToActionImmediately)
                    {
                        // Leaving the loading screen needs LoadingPercentage of at least 100; a
                        // click, any key held down, or BriefingJumpToActionImmediately then starts
                        // the switch to the level.
                        if (LoadingPercentage >= 100)
                        {
                            SplashAscending = false; SplashDescending = true; TargetScreen = Screen.Level;
                        }
                    }
                    break;
            }

            // KEYS TO INPUT BUFFER
            bool feedbackTyped = false;
            // Feedback typing drops control characters from keyInput.Buffer, Backspace removes the
            // last character and Enter adds a newline; VictoryBlockingInput suppresses appending.
            // The buffer is cleared every frame whether or not text was taken, so keys never carry
            // over.
            if (ActivePopup != null && ActivePopup.Type==PopupType.SendFeedback)
            {
                if (keyInput.Buffer != "" && !VictoryBlockingInput)
                {
                    string klavesy = "";
                    for (int i = 0; i < keyInput.Buffer.Length; i++)
                    {
                        char m = keyInput.Buffer[i];
                        if (!Char.IsControl(m))
                        {
                            klavesy += m;
                        }
                    }

                    FeedbackText += klavesy;
                    
                    feedbackTyped = true;
                    keyInput.ClearBuffer();
                }
                if (keyInput.BackSpace && FeedbackText.Length>0)
                {
                    FeedbackText=FeedbackText.Substring(0,FeedbackText.Length-1);
                }
                if(keyInput.Enter)
                {
                    FeedbackText+=Environment.NewLine;
                }
            }
            if(!feedbackTyped)
            keyInput.ClearBuffer();

            // In the options screen, hovered sliders follow MouseOverSlide without a button being
            // held. The video slider maps under 0.1 to LOW, over 0.9 to HIGH and anything else to
            // NORMAL.
            if (IsOptionsDisplayed)
            {
                switch (MouseOverButton)
                {
                    case MenuButtons.MusicVolume: globalSettings.MusicVolume = MouseOverSlide;
                        if (currentMusic != null)
                            currentMusic.Volume = globalSettings.MusicVolume;
                        Save(settingsFilename, globalSettings);
                        break;
                    case MenuButtons.SFXVolume: globalSettings.SFXVolume = MouseOverSlide;
                        Save(settingsFilename, globalSettings);
                        break;
                    case MenuButtons.VoiceVolume: globalSettings.VoiceVolume = MouseOverSlide;
                        Save(settingsFilename, globalSettings);
                        break;
                    case MenuButtons.SensitivitySlider: globalSettings.Sensitivity = MouseOverSlide;
                        Save(settingsFilename, globalSettings);
                        break;
                    case MenuButtons.VideoSlider: globalSettings.VideoLevel = (MouseOverSlide < 0.1f) ? VIDEOLEVEL_LOW : (MouseOverSlide > 0.9f) ? VIDEOLEVEL_HIGH : VIDEOLEVEL_NORMAL;
                        Save(settingsFilename, globalSettings);
                        break;
                }

                bool clickSound = true;
                if (mouseLeftJustClicked)
                {
                    switch (MouseOverButton)
                    {
                        // Fixed resolution buttons apply the size, store it as the preferred
                        // window size and save.
                        case MenuButtons.Resolution1024x768: SetResolution(1024, 768);
                            globalSettings.PreferredWindowWidth = 1024;
                            globalSettings.PreferredWindowHeight = 768;
                            Save(settingsFilename, globalSettings);
                            break;
                        case MenuButtons.Resolution1280x1024: SetResolution(1280, 1024);
                            globalSettings.PreferredWindowWidth = 1280;
                            globalSettings.PreferredWindowHeight = 1024;
                            Save(settingsFilename, globalSettings);
                            break;
                        case MenuButtons.Resolution1680x1050: SetResolution(1680, 1050);
                            globalSettings.PreferredWindowWidth = 1680;
                            globalSettings.PreferredWindowHeight = 1050;
                            Save(settingsFilename, globalSettings);
                            break;
                        // Here the stored flag is flipped from its own value, not read from
                        // graphics.IsFullScreen as in the popup handler.
                        case MenuButtons.FullscreenMode:
                            graphics.ToggleFullScreen();
                            globalSettings.FullScreen = !globalSettings.FullScreen;
                            Save(settingsFilename, globalSettings);
                            break;
                        // HF2, HF3 and HF4 set the three frequency levels directly, unlike the
                        // popup where HF2 is a slider.
                        case MenuButtons.HF2: globalSettings.HlaskyFrequency = HlaskyFrequencies.None_Level1;
                            Save(settingsFilename, globalSettings);
                            break;
                        case MenuButtons.HF3: globalSettings.HlaskyFrequency = HlaskyFrequencies.Some_Level2;
                            Save(settingsFilename, globalSettings);
                            break;
                        case MenuButtons.HF4: globalSettings.HlaskyFrequency = HlaskyFrequencies.All_Level3;
                            Save(settingsFilename, globalSettings);
                            break;
                        case MenuButtons.ReturnToGame:
                            IsOptionsDisplayed = false;
                            ResetMouseToCenterAndNoRotation();
                            break;
                        case MenuButtons.ReturnToMenu:
                            IsOptionsDisplayed = false;
                            // From a level this stops both voices and the level-0 mechanical
                            // sound, then switches to the menu at once with a fade-in from alpha
                            // 0.
                            if (CurrentScreen == Screen.Level)
                            {
                                StopVoice(CurrentVoice);
                                StopVoice(BackgroundVoice);
                                if(level0Mechanical != null && level0Mechanical.State == SoundState.Playing) 
                                    level0Mechanical.Stop();
                                CurrentScreen = Screen.Menu;
                                SplashAlpha = 0.0f;
                                SplashAscending = true;
                                SplashDescending = false;
                            }
                            break;
                        default: clickSound = false;
                            break;
                    }
                    if (clickSound)
                        PlaySFX(soundClick);
                }
            }

            // ALL KEYBOARD STATES PROCESSED AT THIS TIME
            oldKs = newKs;
            // Old states are saved here, after all input handling, so next frame's release tests
            // compare against this frame.
            oldMs = newMs;


            // FLICKERING
            if (flickeringAlfaAscending)
            {
                // The flicker alpha moves by flickeringAlfaSpeed per tick, bouncing between
                // flickeringAlfaMinimum and flickeringAlfaMaximum.
                flickeringAlfa += flickeringAlfaSpeed;
                if (flickeringAlfa >= flickeringAlfaMaximum)
                {
                    flickeringAlfa = flickeringAlfaMaximum;
                    flickeringAlfaAscending = false;
                }
            }
            else
            {
                flickeringAlfa -= flickeringAlfaSpeed;
                if (flickeringAlfa <= flickeringAlfaMinimum)
                {
                    flickeringAlfa = flickeringAlfaMinimum;
                    flickeringAlfaAscending = true;
                }
            }

            // Popups are updated with this frame's elapsed seconds, after the input handling
            // above.
            UpdatePopups(elapsed);

            // INTERNET - PERIODIC
            if (NextEquatecSendIn < DateTime.Now)
            {
                // Every 2 seconds a line is appended to InternetEqatecLog inside lock
                // (MutexInternet): position as ints, angles to 3 decimals, ammo, HP, XP, level,
                // gold, environment, screen and install id. The player part is skipped when Player
                // is null.
                lock (MutexInternet)
                {
                    if (Player != null)
                        InternetEqatecLog += "::PLAYERX=" + (int)Player.Location.X + "::PLAYERY=" + (int)Player.Location.Y +
                            "::ROTATION=" + Player.Rotation.ToString("0.000") + "::YANGLE=" + Player.YAngle.ToString("0.000") +
                            "::AMMO=" + Player.Ammo.ToString() + "::HP=" + (int)Player.HP +
                            "::XP=" + Player.XP + "::LEVEL=" + Player.Level + "::GOLD=" + Player.Gold;
                    if (CurrentEnvironment != null)
                        InternetEqatecLog += "::ENVIRON=" + CurrentEnvironment.Name;
                    InternetEqatecLog += "::SCREEN=" + CurrentScreen + "::INSTALLID=" + globalSettings.InstallID;
                }
                // The next send time is set before the thread starts, and a new EquatecSend thread
                // starts every 2 seconds whether or not the last one has finished.
                NextEquatecSendIn = DateTime.Now.AddSeconds(2);
                Thread sendThread = new Thread(EquatecSend);
                sendThread.Start();
            }

            // Hands the frame to the base Game so its own update processing still runs.
            base.Update(gameTime);
        }
        }
}
