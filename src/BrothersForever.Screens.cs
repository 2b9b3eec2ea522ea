/*
 * Drives the game's screens and dialogue flow inside the main game class: it advances dialogue
 * nodes, draws the menu, loading, intro and options screens, and draws and hit-tests buttons.
 * DrawScreen runs every frame. It draws the current screen using the shared fade value
 * SplashAlpha, then advances that fade. When a fade-out reaches zero it switches CurrentScreen,
 * and for a loading target it starts a background load thread. DrawButton both renders a control
 * and, during drawing, writes the shared hover fields MouseOverButton, MouseOverSlide and
 * DialogueNodeMouseOver, so the last qualifying control drawn under the mouse wins. SendToQueue
 * resets the voice queue, applies a node's side effects and picks the next CurrentDialogue.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BrothersForeverNS
{   
    //this is the main class
    public partial class BrothersForever : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Clears the subtitle and pending voice docs and stops the playing voice channel before
        /// queuing the new node's docs, so lines from the previous node neither keep playing nor
        /// stay queued ahead of the new ones. CurrentVoice itself is not cleared here.
        /// </summary>
        public void SendToQueue(DialogueNode dialognode)
        {
            LastSubtitle = "";
            VoiceQueue.Clear();
            if (CurrentVoice != null)
            {
                CurrentVoice.FSound.Channel.stop();
            }
            // A null VoiceDocuments list queues nothing, just like an empty one, and the docs keep
            // their list order in VoiceQueue.
            if (dialognode.VoiceDocuments != null)
            {
                foreach (VoiceDoc voicedoc in dialognode.VoiceDocuments)
                {
                    VoiceQueue.Add(voicedoc);
                }
            }
            // Null and empty string both mean no action; only a non-empty string reaches
            // EffectDialogueSpecialAction, and it runs even when the node then ends the dialogue.
            if (dialognode.SpecialAction != null && dialognode.SpecialAction != "")
            {
                EffectDialogueSpecialAction(dialognode.SpecialAction);
            }
            // The match is exact and case-sensitive, and Add is called every time this node is
            // sent, not just the first time.
            if (dialognode.ConditionType == "ONETIME")
            {
                Player.Onetimes.Add(dialognode.ConditionParameter);
            }
            // The three outcomes are exclusive and checked in priority order: ending the dialogue
            // beats returning to the root, which beats showing this node's options.
            if (dialognode.AfterVoiceDocEndDialogue)
            {
                EndCurrentDialogue();
            }
            else
            {
                if (dialognode.AfterVoiceDocReturnToMain)
                {
                    // Walks the ParentDialogue links to the node whose parent is null. For a chain
                    // root -> A -> B, sending B makes the root current again. The loop has no
                    // depth limit, so parent links must end in null.
                    DialogueNode prevnode = dialognode;
                    while (true)
                    {
                        var parent = prevnode.ParentDialogue;
                        if (parent == null)
                            break;
                        prevnode = parent;
                    }
                    CurrentDialogue = prevnode;
                }
                else
                {
                    // A node with answers stays current so its options can be offered. A leaf
                    // falls back to its parent, which is null for a root leaf; that clears
                    // CurrentDialogue without calling CancelActivePopup.
                    if (dialognode.Options != null && dialognode.Options.Count > 0)
                    {
                        //prepare the answers
                        CurrentDialogue = dialognode;
                    }
                    else
                    {
                        CurrentDialogue = dialognode.ParentDialogue;
                    }
                }
            }
        }

        /// <summary>
        /// A chosen option goes through the same queueing, side effects and next-node choice as any
        /// sent node.
        /// </summary>
        public void ChooseOption(DialogueNode option)
        {
            SendToQueue(option);//if we choose an option, same thing happens as if it would come from a regular node
        }

        public void LoadDialogues(string levelid)
        {
            // Only resets CurrentDialogue to null.
            CurrentDialogue = null;
        }

        /// <summary>
        /// skonci aktualni dialog
        /// </summary>
        private void EndCurrentDialogue()
        {
            // Clearing CurrentDialogue stops the dialogue, and the active popup is closed with the
            // false flag passed to CancelActivePopup.
            CurrentDialogue = null;
            CancelActivePopup(false);
        }

        /// <summary>
        /// Centers the cursor, then stores the same fresh mouse state in both newMs and oldMs, so
        /// any comparison between the two snapshots on the next frame sees no movement from the
        /// jump.
        /// </summary>
        public void ResetMouseToCenterAndNoRotation()
        {
            // center mouse on screen
            Microsoft.Xna.Framework.Input.Mouse.SetPosition(SCREENWIDTH / 2, SCREENHEIGHT / 2);
            // static variables for mouse handling
            newMs = Microsoft.Xna.Framework.Input.Mouse.GetState();
            // Both reads come after SetPosition, so both snapshots hold the centered position.
            oldMs = Microsoft.Xna.Framework.Input.Mouse.GetState();
        }

        public void LoadLanguage()
        {
            // techDemoText is picked by ii once per call, so it follows CurrentLanguage at call
            // time and needs another call after the language changes.
            techDemoText = ii("Controls: " + Environment.NewLine + "[W][A][S][D] movement" + Environment.NewLine + "[left mouse click] shoot" + Environment.NewLine + "[SPACE] pick up/enter/interact" + Environment.NewLine + "[TAB] character menu" + Environment.NewLine + "[Shift] run" + Environment.NewLine + "[ESC] save/load/options" + Environment.NewLine + Environment.NewLine + "Tip: Go to the houses in the town to get quests, then go kill monsters. Also, please report any bugs, feature requests or other comments by pressing F2 and filling out the in-game form." + Environment.NewLine + Environment.NewLine,
                "Ovládání: " + Environment.NewLine + "[W][A][S][D] pohyb" + Environment.NewLine +
                                          "[myš] střílet" + Environment.NewLine +
                                          "[MEZERNÍK] použít" + Environment.NewLine +
                                          "[TAB] menu postavy" + Environment.NewLine +
                                          "[Shift] běžet" + Environment.NewLine +
                                          "[ESC] nastavení" + Environment.NewLine + 
                                          Environment.NewLine +
                                          "Tip: Jděte do domů ve městě a získejte tak úkoly, pak jděte zabít příšery. Prosím nahlašte všechny chyby, žádosti o funkčnost nebo jiné komentáře stisknutím klávesy F2 a vyplněním formuláře (pak budete moci hrát dál).");
        }

        /// <summary>
        /// Returns the Czech text only when CurrentLanguage is Czech; any other language value
        /// falls back to English.
        /// </summary>
        public static string ii(string english, string czech)
        {
            if (CurrentLanguage == LanguageID.Czech)
                return czech;
            else
                return english;
        }

        /// <summary>
        /// zobrazi se volby urovne obrazovek, fullscreen, texty
        /// </summary>
        /// <param name="elapsedSeconds"></param>
        public void DrawOptions(float elapsedSeconds)
        {
            // The 700x500 panel is centered: at 1024x768 its top-left corner is (512-350, 384-250)
            // = (162, 134).
            Rectangle fullscreenRect = new Rectangle(0, 0, SCREENWIDTH, SCREENHEIGHT);
            Rectangle bluerectangle = new Rectangle(SCREENWIDTH / 2 - 700 / 2, SCREENHEIGHT / 2 - 500 / 2, 700, 500);
            { // very dark background
                // Black at alpha 150 dims everything behind the panel without hiding it.
                FillRectangle(fullscreenRect, Color.FromNonPremultiplied(0,0,0,150));
                //Colored box
                FillRectangle(bluerectangle, Color.Green);
                DrawRectangle(bluerectangle, Color.Black, 2);
                // The inner box is inset 4 px and 88 px shorter, so on a 500 px panel it spans 4
                // to 416 px down. The save note drawn 104 px above the bottom (at 396) falls
                // inside its lower edge.
                FillRectangle(new Rectangle(bluerectangle.X + 4, bluerectangle.Y + 4, bluerectangle.Width - 8, bluerectangle.Height - 86 - 2), Color.FromNonPremultiplied(0,140,0,255));
                DrawRectangle(new Rectangle(bluerectangle.X + 4, bluerectangle.Y + 4, bluerectangle.Width - 8, bluerectangle.Height - 86 - 2), Color.Black);
                spriteBatch.DrawString(fontDebug, ("Veškeré změny v nastavení jsou automaticky uloženy."), new Vector2(bluerectangle.X + 8, bluerectangle.Y + bluerectangle.Height - 104), Color.White);

                // The resolution highlight checks only PreferredWindowWidth; for example, a width
                // of 1280 marks the 1280x1024 button whatever the height is.
                bool ButtonSelected = globalSettings.PreferredWindowWidth == 1024;
                DrawButton(MenuButtons.Resolution1024x768, ("Rozlišení 1024x768"), new Rectangle(bluerectangle.X + 10, bluerectangle.Y + 20, 350, 60), 255, true, ButtonSelected);
                ButtonSelected = globalSettings.PreferredWindowWidth == 1280;
                DrawButton(MenuButtons.Resolution1280x1024, ("Rozlišení 1280x1024"), new Rectangle(bluerectangle.X + 10, bluerectangle.Y + 20 + 65, 350, 60), 255, true, ButtonSelected);
                ButtonSelected = globalSettings.PreferredWindowWidth == 1680;
                DrawButton(MenuButtons.Resolution1680x1050, ("Rozlišení 1680x1050"), new Rectangle(bluerectangle.X + 10, bluerectangle.Y + 20 + 130, 350, 60), 255, true, ButtonSelected);
                ButtonSelected = globalSettings.FullScreen;
                DrawButton(MenuButtons.FullscreenMode, ("Celoobrazovkový režim"), new Rectangle(bluerectangle.X + 10, bluerectangle.Y + 20 + 210, 350, 60), 255, true, ButtonSelected);
                // The sliders use the default Old style with the current setting as slidervalue,
                // so the knob sits at value times width; a 300 px slider at 0.5 puts its knob
                // centered 150 px in.
                DrawButton(MenuButtons.MusicVolume, ("Hlasitost hudby"), new Rectangle(bluerectangle.X + 350 + 20, bluerectangle.Y + 20, 300, 60), 255, true, false, globalSettings.MusicVolume);
                DrawButton(MenuButtons.VoiceVolume, ("Hlasitost hlasu"), new Rectangle(bluerectangle.X + 350 + 20, bluerectangle.Y + 20 + 60, 300, 60), 255, true, false, globalSettings.VoiceVolume);
                DrawButton(MenuButtons.SFXVolume, ("Hlasitost zvuků"), new Rectangle(bluerectangle.X + 350 + 20, bluerectangle.Y + 20 + 120, 300, 60), 255, true, false, globalSettings.SFXVolume);
                DrawButton(MenuButtons.SensitivitySlider, ("Senzitivita myši"), new Rectangle(bluerectangle.X + 10, bluerectangle.Y + 20 + 275, 350, 60), 255, true, false, globalSettings.Sensitivity);
                // Maps VideoLevel onto three slider positions: LOW gives 0, NORMAL gives 0.5, and
                // any other value gives 1.0.
                DrawButton(MenuButtons.VideoSlider, ("Kvalita obrazu"), new Rectangle(bluerectangle.X + 10, bluerectangle.Y + 20 + 335, 350, 60), 255, true, false, globalSettings.VideoLevel == VIDEOLEVEL_LOW ? 0.0F : globalSettings.VideoLevel == VIDEOLEVEL_NORMAL ? 0.5F : 1.0F);
                spriteBatch.DrawString(fontDebug, ("Povídavost hlavní postavy:"), new Vector2(bluerectangle.X + 370 + 15, bluerectangle.Y + 207), Color.White);

                // The three chattiness buttons act as a group: the one equal to the current
                // HlaskyFrequency is drawn selected.
                ButtonSelected = globalSettings.HlaskyFrequency == HlaskyFrequencies.None_Level1;
                DrawButton(MenuButtons.HF2, ("Minimum hlášek"), new Rectangle(bluerectangle.X + 370 + 20, bluerectangle.Y + 20 + 210, 300, 40), 255, true, ButtonSelected);
                ButtonSelected = globalSettings.HlaskyFrequency == HlaskyFrequencies.Some_Level2;
                DrawButton(MenuButtons.HF3, ("Středně hlášek"), new Rectangle(bluerectangle.X + 370 + 20, bluerectangle.Y + 20 + 250, 300, 40), 255, true, ButtonSelected);
                ButtonSelected = globalSettings.HlaskyFrequency == HlaskyFrequencies.All_Level3;
                DrawButton(MenuButtons.HF4, ("Všechny hlášky"), new Rectangle(bluerectangle.X + 370 + 20, bluerectangle.Y + 20 + 290, 300, 40), 255, true, ButtonSelected);

                // The return-to-game button appears only inside a level; from the Menu the other
                // button is labeled OK.
                if (CurrentScreen == Screen.Level)
                    DrawButton(MenuButtons.ReturnToGame, ("Zpět do hry"), new Rectangle(bluerectangle.X + 10, bluerectangle.Y + 20 + 400, 300, 70), 255, true);
                DrawButton(MenuButtons.ReturnToMenu, CurrentScreen == Screen.Menu ? "OK" : ("Návrat do hlavní nabídky"), new Rectangle(bluerectangle.X + 10 + 380, bluerectangle.Y + 20 + 400, 300, 70), 255, true);
            }
        }

        /// <summary>
        /// Switches to the loading screen and picks one of three localized tips at random.
        /// </summary>
        public void ChangeScreenToLoadingGame()
        {
            CurrentScreen = Screen.LoadingGame;
            string[] backstory = { ii("Press [TAB] to enter the character menu.", "Stiskněte [TAB] pro vstup do menu postavy."), ii("Whenever you level up, you are given extra ammo.", "Kdykoliv postoupíte na vyšší úroveň, získáte nějaké náboje navíc."), ii("In this tech demo, there are two locations and three quests.", "V tomto technickém demu jsou dvě lokace a tři úkoly.") };

            // The upper bound of Next is exclusive, so Next(0, 3) yields 0, 1 or 2, and any result
            // is a valid index.
            CurrentTip = backstory[rgen.Next(0, backstory.Length)];
        }

        public void LeaveBriefing()
        {
            // Only delegates to EnterInGameFromLoading.
            EnterInGameFromLoading();
        }

        /// <summary>
        /// Fulldraw
        /// </summary>
        public void DrawScreen(float elapsedSeconds)
        {
            // Draws first and updates the fade afterwards, so the alpha computed this frame is
            // shown on the next frame.
            Rectangle fullscreenRect = new Rectangle(0, 0, SCREENWIDTH, SCREENHEIGHT);
            spriteBatch.Draw(imgBlueBackground, fullscreenRect, Color.White);
            // All three fade values come from SplashAlpha in 0..1; for example, 0.5 gives an alpha
            // of 127, because 127.5 is truncated.
            Color color_white_alpha = Color.FromNonPremultiplied(255, 255, 255, (int)(255f * SplashAlpha));
            Color color_black_alpha = Color.FromNonPremultiplied(0, 0, 0, (int)(255f * SplashAlpha));
            int alpha255 = (int)(SplashAlpha * 255f);
            //intro slides
            if (CurrentScreen == Screen.Intro)
            {
                spriteBatch.Draw(imgIntroSlide, fullscreenRect, color_white_alpha);
            }

            if (CurrentScreen == Screen.Menu)
            {
                spriteBatch.Draw(imgBlueBackground, fullscreenRect, color_white_alpha);
                // While the options overlay is up, the title is drawn white instead of black.
                DrawStringSimplified(ii("STREAMSTEP Tech Demo", "STREAMSTEP Technické demo"), new Rectangle(30, 30, SCREENWIDTH, 200), IsOptionsDisplayed ? color_white_alpha : color_black_alpha, fontBig);
                DrawStringSimplified(ii("Thank you for taking the time to test this game.", "Děkujeme za čas strávený testováním této hry."), new Rectangle(30, 80, SCREENWIDTH, 200), IsOptionsDisplayed ? color_white_alpha : color_black_alpha, fontMedium);

                // BlueButton controls with no popup register hover only while ActivePopup is null,
                // so an open popup blocks these menu buttons.
                DrawButton(MenuButtons.StartNewGame, ii("New Game", "Nová hra"), new Rectangle(SCREENWIDTH - 300 - 10, 400, 300, 40), alpha255, false, false, -1f, -1, -1, null, InterfaceControlStyle.BlueButton);
                DrawButton(MenuButtons.LoadGame, ii("Load game", "Nahrát hru"), new Rectangle(SCREENWIDTH - 300 - 10, 450, 300, 40), alpha255, false, false, -1f, -1, -1, null, InterfaceControlStyle.BlueButton);
                DrawButton(MenuButtons.Options, ii("Options", "Nastavení"), new Rectangle(SCREENWIDTH - 300 - 10, 500, 300, 40), alpha255, false, false, -1f, -1, -1, null, InterfaceControlStyle.BlueButton);
                DrawButton(MenuButtons.ExitToWindows, ii("Quit", "Ukončit hru"), new Rectangle(SCREENWIDTH - 300 - 10, 600, 300, 40), alpha255, false, false, -1f, -1, -1, null, InterfaceControlStyle.BlueButton);
            }
            if (CurrentScreen == Screen.LoadingGame)
            {
                spriteBatch.Draw(imgBlueBackground, fullscreenRect, color_white_alpha);
                DrawStringSimplified("Tip" + Environment.NewLine + Environment.NewLine + CurrentTip, new Rectangle(100, 580, SCREENWIDTH - 200, 300), color_black_alpha, fontMedium);
                FillRectangle(new Rectangle(100, SCREENHEIGHT - 70, SCREENWIDTH - 200, 50), Color.FromNonPremultiplied(Color.Gray.R, Color.Gray.G, Color.Gray.B, alpha255));
                // The bar width scales LoadingPercentage from 0 to 100. At 1024 width the track is
                // 824 px, and 50% fills 412 px. From 99% up it turns lime.
                FillRectangle(new Rectangle(100, SCREENHEIGHT - 70, (int)((SCREENWIDTH - 200) * LoadingPercentage / 100f), 50), LoadingPercentage >= 99.0f ? Color.FromNonPremultiplied(Color.Lime.R, Color.Lime.G, Color.Lime.B, alpha255) : Color.FromNonPremultiplied(Color.Aqua.R, Color.Aqua.G, Color.Aqua.B, alpha255));
                DrawRectangle(new Rectangle(100, SCREENHEIGHT - 70, SCREENWIDTH - 200, 50), color_black_alpha, 1);
                // At 99% or more the label changes from the loading text to the continue prompt;
                // the threshold is 99, not 100.
                DrawStringSimplified(LoadingPercentage >= 99.0f ? ii("Press any key or left-click to continue", "Stiskněte libovolnou klávesu nebo levé tlačítko myši pro pokračování") : (ii("Loading ", "Nahrávám ") + LoadingText + "..."), new Rectangle(100, SCREENHEIGHT - 70, SCREENWIDTH - 200, 50), color_black_alpha, fontMedium, TextAlignment.Middle);
            }

            //logo and intro splashes
            //tween alpha (ascending and descending)
            if (SplashAscending)
            {
                // Scaling by elapsedSeconds makes the fade last 1/SPLASHSPEED seconds at any frame
                // rate; the value is clamped at 1 and ascending stops there.
                SplashAlpha += SPLASHSPEED * elapsedSeconds;
                if (SplashAlpha >= 1f)
                {
                    SplashAlpha = 1f;
                    SplashAscending = false;
                }
            }
            if (SplashDescending)
            {
                // When a fade-out reaches 0, the screen changes. SplashID 2 marks the end of the
                // intro, so it moves to Menu and fades in. Setting SplashID to 5 leaves it outside
                // the intro switch cases.
                SplashAlpha -= SPLASHSPEED * elapsedSeconds;
                if (SplashAlpha <= 0f)
                {
                    SplashAlpha = 0f;
                    SplashDescending = false;
                    if (SplashID == 2)
                    {
                        CurrentScreen = Screen.Menu;
                        SplashID = 5;
                        SplashAscending = true;
                    }
                    else
                    {
                        // Any other fade-out lands on TargetScreen and starts a fade-in there.
                        CurrentScreen = TargetScreen;
                        SplashDescending = false;
                        SplashAscending = true;
                        if (TargetScreen == Screen.Level)
                        {
                            //StartGame                                
                            Microsoft.Xna.Framework.Input.Mouse.SetPosition(SCREENWIDTH / 2, SCREENHEIGHT / 2);
                            // Entering a level centers and hides the cursor, records the start
                            // time, and calls LeaveBriefing before EnterEnvironment, in that
                            // order.
                            IsMouseVisible = false;
                            levelStartedAt = DateTime.Now;
                            LeaveBriefing();
                            EnterEnvironment();
                            
                        }
                        if (TargetScreen == Screen.LoadingGame)
                        {
                            // The percentage is reset before the thread starts, so the bar starts
                            // empty. Loading runs off the draw thread with parameters (true, ""),
                            // so the frame loop keeps drawing the loading screen meanwhile.
                            LoadingPercentage = 0.0f;
                            new System.Threading.Thread(StartOrLoadGame).Start(new StartOrLoadGameParams(true, ""));
                            BriefingJumpToActionImmediately = false;
                            // CurrentScreen is already LoadingGame here; this call mainly picks
                            // the tip.
                            ChangeScreenToLoadingGame();
                        }
                    }
                }
            }

            if (CurrentScreen == Screen.Intro)
            {
                // Intro timeline once the deadline passes: 0 becomes 1, which resets alpha to 0,
                // starts a fade-in and sets a 3 s hold. When the hold expires, 1 becomes 2 and
                // starts a fade-out, and the handler above then switches to Menu. 3 becomes 4 the
                // same way, while 2 and other values wait.
                if (SplashNextChangeOn < DateTime.Now)
                {
                    switch (SplashID)
                    {
                        case 0:
                            SplashID = 1;
                            SplashNextChangeOn = DateTime.Now.AddSeconds(3.0);
                            SplashAscending = true;
                            SplashAlpha = 0f;
                            break;
                        case 1:
                            SplashID = 2;
                            SplashDescending = true;
                            SplashAscending = false;
                            break;
                        case 3:
                            SplashID = 4;
                            SplashDescending = true;
                            SplashAscending = false;
                            break;
                        case 2:   // Just wait
                        default:   // Just wait
                            break;
                    }
                }
            }
        }

        private void DrawButton(MenuButtons menuButtons, string text, Rectangle rectangle, int alfa, bool isinoptions = false, bool selected = false, float slidervalue = -1f, int dialogueoption = -1, int slot = -1, Popup popup = null, InterfaceControlStyle style = InterfaceControlStyle.Old)
        {
            // Textures are tinted white with the given alpha, so alfa fades each image without
            // recoloring it.
            Color backgroundcolor = Color.FromNonPremultiplied(255, 255, 255, alfa);
            Color black = Color.FromNonPremultiplied(0, 0, 0, alfa);
            // The style checks are independent ifs, but only one branch can match a given style
            // value.
            if (style == InterfaceControlStyle.BlueSlider)
            {
                bool ismouseover = IsMouseOver(rectangle);
                if (newMs.LeftButton == Microsoft.Xna.Framework.Input.ButtonState.Pressed)
                {
                    if (ismouseover)
                    {
                        // This popup check lets a popup-less control register even while a popup
                        // is open, unlike BlueButton, which requires ActivePopup to be null in
                        // that case.
                        if (popup == null || popup == ActivePopup)
                        {
                            MouseOverButton = menuButtons;
                            // Holding the button sets the value from the mouse's relative X. For a
                            // rect at X 100 and width 300, a mouse at 250 gives 0.5, shown as
                            // "50%" this same frame.
                            MouseOverSlide = (newMs.X - rectangle.X) / (float)rectangle.Width;
                            slidervalue = MouseOverSlide;
                        }
                    }
                }
                spriteBatch.DrawString(fontDebug, text + ": " + (int)(slidervalue * 100f) + "%", new Vector2(rectangle.X, rectangle.Y), black);
                FillRectangle(new Rectangle(rectangle.X, rectangle.Y + 30 - 2, rectangle.Width, 4), black);
                // The knob is 8 px wide and centered on the value by subtracting half its width, 4
                // px.
                FillRectangle(new Rectangle(rectangle.X + (int)(slidervalue * rectangle.Width) - (8 / 2), rectangle.Y + 30 - 10, 8, 20), black);
            }
            if (style == InterfaceControlStyle.BlueButton)
            {
                bool ismouseover = IsMouseOver(rectangle);
                if (ismouseover)
                {
                    if (ActivePopup == null || popup == ActivePopup)
                    {
                        MouseOverButton = menuButtons;
                    }

                    if (newMs.LeftButton == Microsoft.Xna.Framework.Input.ButtonState.Pressed)
                    {
                        spriteBatch.Draw(imgButtonMouseOver, rectangle, Color.FromNonPremultiplied(Color.Yellow.R, Color.Yellow.G, Color.Yellow.B, alfa));
                    }
                    else
                    {
                        spriteBatch.Draw(imgButtonMouseOver, rectangle, backgroundcolor);
                    }
                    // A slot is selected on hover, not on click, whenever a slot index and popup
                    // are supplied.
                    if (slot != -1 && popup != null)
                    {
                        popup.SlotSelected = slot;
                    }
                }
                else
                {
                    // A selected button keeps the hover image even when the mouse is elsewhere.
                    if (selected)
                        spriteBatch.Draw(imgButtonMouseOver, rectangle, backgroundcolor);
                    else
                        spriteBatch.Draw(imgButtonUnclicked, rectangle, backgroundcolor);
                }
                DrawStringSimplified(text, new Rectangle(rectangle.X + 20, rectangle.Y, rectangle.Width - 20, rectangle.Height), black, fontMedium, TextAlignment.Left);
            }
            if (style == InterfaceControlStyle.GiantBlueButton)
            {
                bool ismouseover = IsMouseOver(rectangle);
                if (ismouseover)
                {
                    if (popup == null || popup == ActivePopup)
                    {
                        MouseOverButton = menuButtons;
                    }
                    if (newMs.LeftButton == Microsoft.Xna.Framework.Input.ButtonState.Pressed)
                    {
                        spriteBatch.Draw(imgGiantButtonMouseOver, rectangle, Color.FromNonPremultiplied(Color.Yellow.R, Color.Yellow.G, Color.Yellow.B, alfa));
                    }
                    else
                    {
                        spriteBatch.Draw(imgGiantButtonMouseOver, rectangle, backgroundcolor);
                    }
                }
                else
                {
                    spriteBatch.Draw(imgGiantButtonUnclicked, rectangle, backgroundcolor);
                }
                DrawStringSimplified(text, new Rectangle(rectangle.X + 20, rectangle.Y, rectangle.Width - 20, rectangle.Height), black, fontMedium, TextAlignment.Left);
            }
            if (style == InterfaceControlStyle.BlueDialogue)
            {
                bool ismouseover = IsMouseOver(rectangle);
                Color textcolor = Color.FromNonPremultiplied(Color.Black.R, Color.Black.G, Color.Black.B, alfa);
                if (ismouseover)
                {
                    if (popup == null || popup == ActivePopup)
                    {
                        MouseOverButton = menuButtons;
                    }
                    // DialogueNodeMouseOver is set on hover even when the popup check fails. This
                    // needs a non-null CurrentDialogue and a valid option index, or indexing
                    // throws.
                    DialogueNodeMouseOver = CurrentDialogue.Options[dialogueoption];
                    if (newMs.LeftButton == Microsoft.Xna.Framework.Input.ButtonState.Pressed)
                    {
                        FillRectangle(rectangle, Color.FromNonPremultiplied(Color.Blue.R, Color.Blue.G, Color.Blue.B, alfa));
                        textcolor = Color.FromNonPremultiplied(Color.White.R, Color.White.G, Color.White.B, alfa);
                        DrawRectangle(rectangle, Color.FromNonPremultiplied(Color.White.R, Color.White.G, Color.White.B, alfa));
                    }
                    else
                    {
                        FillRectangle(rectangle, Color.FromNonPremultiplied(Color.Aquamarine.R, Color.Aquamarine.G, Color.Aquamarine.B, alfa));
                        DrawRectangle(rectangle, Color.FromNonPremultiplied(Color.Black.R, Color.Black.G, Color.Black.B, alfa));
                    }
                }
                // The text is drawn in every state; only the hovered state paints a background.
                DrawStringSimplified(text, new Rectangle(rectangle.X + 2, rectangle.Y + 3, rectangle.Width, rectangle.Height - 6), textcolor, fontMedium, TextAlignment.TopLeft);
            }
            if (style == InterfaceControlStyle.BlueCheckbox || style == InterfaceControlStyle.BlueRadioButton)
            {
                bool ismouseover = IsMouseOver(rectangle);
                // The 20x20 box is vertically centered: for a row 40 px tall it starts 10 px down.
                Rectangle radiorectangle = new Rectangle(rectangle.X, rectangle.Y + rectangle.Height / 2 - 10, 20, 20);
                Color radiocolor = Color.FromNonPremultiplied(Color.Aquamarine.R, Color.Aquamarine.G, Color.Aquamarine.B, alfa);
                if (ismouseover)
                {
                    if (popup == null || popup == ActivePopup)
                    {
                        MouseOverButton = menuButtons;
                        // For checkboxes and radio buttons, MouseOverSlide carries the caller's
                        // slidervalue through unchanged rather than a mouse position.
                        MouseOverSlide = slidervalue;
                    }
                    if (newMs.LeftButton == Microsoft.Xna.Framework.Input.ButtonState.Pressed)
                        radiocolor = Color.FromNonPremultiplied(Color.Blue.R, Color.Blue.G, Color.Blue.B, alfa);
                    else
                        radiocolor = Color.FromNonPremultiplied(Color.Yellow.R, Color.Yellow.G, Color.Yellow.B, alfa);
                }
                FillRectangle(radiorectangle, radiocolor);
                // Selected adds a black 12x12 square inset 4 px inside the 20x20 box.
                if (selected)
                    FillRectangle(new Rectangle(radiorectangle.X + 4, radiorectangle.Y + 4, radiorectangle.Width - 8, radiorectangle.Height - 8), black);
                DrawRectangle(radiorectangle, black, 2);

                DrawStringSimplified(text, new Rectangle(rectangle.X + 25, rectangle.Y, rectangle.Width - 25, rectangle.Height), black, fontSmall, TextAlignment.Left);
            }
            if (style == InterfaceControlStyle.Old)
            {
                // Hover counts only when no options overlay is shown or the button belongs to the
                // options panel, so menu buttons behind the panel don't react.
                if (IsMouseOver(rectangle) && ((!IsOptionsDisplayed) || isinoptions))
                {
                    //if there is no popup displayed or this popup is displayed as top-most
                    if (popup == null || popup == ActivePopup)
                    {
                        MouseOverButton = menuButtons;
                        // While pressed, this stores the relative mouse X; otherwise it stores the
                        // current slidervalue. For example, an unpressed music slider at 0.7
                        // reports 0.7.
                        MouseOverSlide = newMs.LeftButton == Microsoft.Xna.Framework.Input.ButtonState.Pressed ? (newMs.X - rectangle.X) / (float)rectangle.Width : slidervalue;
                    }
                    if (menuButtons == MenuButtons.DialogueOption)
                    {
                        DialogueNodeMouseOver = CurrentDialogue.Options[dialogueoption];
                    }
                    if (newMs.LeftButton == Microsoft.Xna.Framework.Input.ButtonState.Pressed)
                        FillRectangle(rectangle, Color.FromNonPremultiplied(Color.DeepPink.R, Color.DeepPink.G, Color.DeepPink.B, alfa));
                    else
                        FillRectangle(rectangle, Color.FromNonPremultiplied(Color.Yellow.R, Color.Yellow.G, Color.Yellow.B, alfa));
                }
                else
                {
                    if (selected)
                        FillRectangle(rectangle, Color.FromNonPremultiplied(Color.Lime.R, Color.Lime.G, Color.Lime.B, alfa));
                    else
                        FillRectangle(rectangle, Color.FromNonPremultiplied(Color.White.R, Color.White.G, Color.White.B, alfa));
                }
                DrawRectangle(rectangle, Color.Black);
                DrawRectangle(new Rectangle(rectangle.X + 2, rectangle.Y + 2, rectangle.Width - 4, rectangle.Height - 4), Color.Black);
                // The default slidervalue of -1 means no knob is drawn.
                if (slidervalue >= 0)
                    FillRectangle(new Rectangle(rectangle.X + (int)(slidervalue * rectangle.Width) - (8 / 2), rectangle.Y + 4, 8, rectangle.Height - 8), black);
                // The text is left-aligned with a six-space indent when options are shown or the
                // button isn't an options button. An options button drawn while options are hidden
                // is centered instead.
                if (IsOptionsDisplayed || (!isinoptions))
                {
                    DrawStringSimplified("      " + text, rectangle, Color.FromNonPremultiplied(0, 0, 0, alfa), menuButtons == MenuButtons.DialogueOption ? fontDebug : fontMedium, TextAlignment.Left);
                }
                else
                {
                    DrawStringSimplified(text, rectangle, Color.FromNonPremultiplied(0, 0, 0, alfa), fontMedium, TextAlignment.Middle);
                }
            }
        }

        public bool IsMouseOver(Rectangle rect)
        {
            // The test is half-open: left and top edges count, right and bottom don't. For a rect
            // at X 10 with width 350, X 359 is inside and 360 is not, so adjacent rectangles never
            // both report hover.
            return (newMs.X >= rect.X && newMs.Y >= rect.Y && newMs.X < rect.X + rect.Width && newMs.Y < rect.Y + rect.Height);
        }

        private void SetHeading(Vector2 heading)
        {
            // Atan2 takes (X, Y) here, so the angle is measured from the +Y axis, which matches
            // the (sin, cos) rebuild in the overload. A heading of (1, 0) gives pi/2, which
            // rebuilds as roughly (1, 0); a zero vector gives 0, which becomes (0, 1).
            SetHeading((float)Math.Atan2(heading.X, heading.Y));
        }

        private void SetHeading(float r)
        {
            Player.Rotation = r;
            // Rotation and Heading are always set together, so Heading stays a unit vector
            // consistent with Rotation.
            Player.Heading = new Vector2((float)Math.Sin(Player.Rotation), (float)Math.Cos(Player.Rotation));
        }

        private Vector2 PolickoToVector2(Policko policko)
        {
            // Copies X and Y into a Vector2 as-is, with no scaling.
            return new Vector2(policko.X, policko.Y);
        }
    }
}
