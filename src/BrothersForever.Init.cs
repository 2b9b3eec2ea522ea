using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BrothersForeverNS
{
    public partial class BrothersForever : Microsoft.Xna.Framework.Game
    {
        #region Init

        /// <summary>
        /// Sets up settings, effects, buffers and everything else the game reads before any level is loaded.
        /// </summary>
        public void DoBasicInitialization()
        {
            settingsDirectory = Path.Combine(AppContext.BaseDirectory, "Saves");
            Directory.CreateDirectory(settingsDirectory);
            settingsFilename = Path.Combine(settingsDirectory, "settings.xml");
            LoadSettings();

            Resolutions.Clear();
            foreach (DisplayMode mode in GraphicsAdapter.DefaultAdapter.SupportedDisplayModes)
            {
                if (!Resolutions.Exists(r => r.Width == mode.Width && r.Height == mode.Height))
                    Resolutions.Add(new Resolution(mode.Width, mode.Height));
            }
            SetResolution(globalSettings.PreferredWindowWidth, globalSettings.PreferredWindowHeight);
            if (globalSettings.FullScreen != graphics.IsFullScreen)
                graphics.ToggleFullScreen();

            LoadLanguage();
            LoadAllWeapons();

            #region Effects and buffers
            effect = new BasicEffect(GraphicsDevice);
            effect.TextureEnabled = true;
            effect.LightingEnabled = true;
            effectNoLight = new BasicEffect(GraphicsDevice);
            effectNoLight.TextureEnabled = true;
            viewport = GraphicsDevice.Viewport;

            // a box of side TILESIZE3D around the origin: 6 faces, 4 vertices each
            Vector3[] normals = { Vector3.Up, Vector3.Down, Vector3.Left, Vector3.Right, Vector3.Forward, Vector3.Backward };
            boxNormalData = new VertexPositionNormalTexture[24];
            boxIndices = new short[36];
            for (int f = 0; f < 6; f++)
            {
                Vector3 n = normals[f];
                Vector3 side1 = new Vector3(n.Y, n.Z, n.X);
                Vector3 side2 = Vector3.Cross(n, side1);
                Vector2[] corners = { new Vector2(-1, -1), new Vector2(-1, 1), new Vector2(1, 1), new Vector2(1, -1) };
                for (int c = 0; c < 4; c++)
                {
                    Vector3 position = (n + side1 * corners[c].X + side2 * corners[c].Y) * TILESIZE3D / 2f;
                    boxNormalData[f * 4 + c] = new VertexPositionNormalTexture(position, n, (corners[c] + Vector2.One) / 2f);
                }
                short[] quad = { 0, 1, 2, 0, 2, 3 };
                for (int i = 0; i < 6; i++)
                    boxIndices[f * 6 + i] = (short)(f * 4 + quad[i]);
            }
            omniBuffer = new VertexBuffer(GraphicsDevice, typeof(VertexPositionNormalTexture), 24, BufferUsage.WriteOnly);
            omniBuffer.SetData(boxNormalData);
            omniIBuffer = new IndexBuffer(GraphicsDevice, IndexElementSize.SixteenBits, 36, BufferUsage.WriteOnly);
            omniIBuffer.SetData(boxIndices);

            // an upright rectangle TILESIZE3D wide and twice as high, standing on the origin
            VertexPositionTexture[] rectangleData = {
                new VertexPositionTexture(new Vector3(0, 2 * TILESIZE3D, 0), new Vector2(0, 0)),
                new VertexPositionTexture(new Vector3(TILESIZE3D, 2 * TILESIZE3D, 0), new Vector2(1, 0)),
                new VertexPositionTexture(new Vector3(0, 0, 0), new Vector2(0, 1)),
                new VertexPositionTexture(new Vector3(TILESIZE3D, 0, 0), new Vector2(1, 1)) };
            rectangleVerticalBuffer = new VertexBuffer(GraphicsDevice, typeof(VertexPositionTexture), 4, BufferUsage.WriteOnly);
            rectangleVerticalBuffer.SetData(rectangleData);
            rectangleIBuffer = new IndexBuffer(GraphicsDevice, IndexElementSize.SixteenBits, 6, BufferUsage.WriteOnly);
            rectangleIBuffer.SetData(new short[] { 0, 1, 2, 1, 3, 2 });
            #endregion

            InitializeVoices();
            SetMusic(soundMusicCalm);
        }

        /// <summary>
        /// Reads the settings file, or writes the defaults when there is none.
        /// </summary>
        public void LoadSettings()
        {
            globalSettings = new GameSettings
            {
                VideoLevel = VIDEOLEVEL_HIGH,
                HlaskyFrequency = HlaskyFrequencies.Some_Level2,
                PreferredWindowWidth = SCREENWIDTH,
                PreferredWindowHeight = SCREENHEIGHT,
                MusicVolume = 0.5f,
                SFXVolume = 0.8f,
                VoiceVolume = 1f,
                Sensitivity = 0.3f
            };
            if (File.Exists(settingsFilename))
            {
                using (FileStream fs = File.OpenRead(settingsFilename))
                    globalSettings = (GameSettings)new XmlSerializer(typeof(GameSettings)).Deserialize(fs);
            }
            if (string.IsNullOrEmpty(globalSettings.InstallID))
            {
                globalSettings.InstallID = Guid.NewGuid().ToString();
            }
            Save(settingsFilename, globalSettings);
        }

        public void Save(string filename, GameSettings settings)
        {
            using (FileStream fs = File.Create(filename))
                new XmlSerializer(typeof(GameSettings)).Serialize(fs, settings);
        }

        #endregion

        #region Popups

        public void NewPopup(Popup popup)
        {
            popup.Alfa = 0f;
            popup.AlfaDescending = false;
            PopupStack.Add(popup);
            ActivePopup = popup;
        }

        /// <summary>
        /// Closes the top-most popup: it fades out, and the one below it takes the input.
        /// </summary>
        public void CancelActivePopup(bool playSound = true)
        {
            if (ActivePopup == null)
                return;
            if (playSound)
                PlaySFX(soundClick);
            ActivePopup.AlfaDescending = true;
            ActivePopup = PopupStack.FindLast(p => !p.AlfaDescending);
        }

        public void UpdatePopups(float elapsedSeconds)
        {
            for (int i = PopupStack.Count - 1; i >= 0; i--)
            {
                Popup p = PopupStack[i];
                if (p.AlfaDescending)
                {
                    p.Alfa -= POPUP_ALFA_SPEED * elapsedSeconds;
                    if (p.Alfa <= 0f)
                        PopupStack.RemoveAt(i);
                }
                else
                {
                    p.Alfa = Math.Min(1f, p.Alfa + POPUP_ALFA_SPEED * elapsedSeconds);
                }
            }
            ActivePopup = PopupStack.FindLast(p => !p.AlfaDescending);
        }

        private void CancelAllPopups()
        {
            PopupStack.Clear();
            ActivePopup = null;
        }

        public void EffectPopupButtonAction(Popup popup, PopupButton button)
        {
            switch (popup.Tag)
            {
                case "QUIT":
                    if (button.ID == 0)
                        Exit();
                    else
                        CancelActivePopup(false);
                    break;

                case "RETURNTOMENU":
                    if (button.ID == 0)
                    {
                        StopVoice(CurrentVoice);
                        StopVoice(BackgroundVoice);
                        StopSFX(level0Mechanical);
                        CurrentVoice = null;
                        VoiceQueue.Clear();
                        CurrentDialogue = null;
                        CancelAllPopups();
                        CurrentScreen = Screen.Menu;
                        TargetScreen = Screen.Menu;
                        SplashAlpha = 0f;
                        SplashAscending = true;
                        SplashDescending = false;
                    }
                    else
                        CancelActivePopup(false);
                    break;

                case "SAVEORLOAD":
                    if (button.ID == 0)
                    {
                        string filename = settingsDirectory + "/Save" + popup.SlotSelected + ".xml";
                        CancelAllPopups();
                        if (popup.IsSave)
                        {
                            Savefile file = new Savefile();
                            GatherIntoSavefile(file);
                            file.SaveTo(filename);
                            Overhead(ii("Game saved.", "Hra uložena."), Color.Lime);
                        }
                        else
                        {
                            StopVoice(CurrentVoice);
                            CurrentVoice = null;
                            VoiceQueue.Clear();
                            CurrentDialogue = null;
                            LoadingPercentage = 0f;
                            SplashAlpha = 1f;
                            SplashAscending = false;
                            SplashDescending = false;
                            ChangeScreenToLoadingGame();
                            new Thread(StartOrLoadGame).Start(new StartOrLoadGameParams(false, filename));
                        }
                    }
                    else
                        CancelActivePopup(false);
                    break;

                case "CONFIRMTRADE":
                    if (button.ID == 0)
                    {
                        if (button.Tag == "SALE")
                        {
                            Player.Inventory.RemoveOne(popup.Item);
                            popup.SellerInventory.Items.Add(popup.Item);
                            GrantPlayerGold((int)(popup.Item.Cost * MERCHANT_BUY_FOR_PRICE_TIMES));
                        }
                        if (button.Tag == "PURCHASE")
                        {
                            popup.SellerInventory.RemoveOne(popup.Item);
                            GrantPlayerItem(popup.Item);
                            Player.Gold -= (int)(popup.Item.Cost * MERCHANT_SELL_FOR_PRICE_TIMES);
                            PlaySFX(soundCoin);
                        }
                        Player.Inventory.Recalc();
                        popup.SellerInventory.Recalc();
                    }
                    CancelActivePopup(false);
                    break;

                case "ENTER":
                    CancelActivePopup(false);
                    if (button.ID == 0)
                        Sync_TransferToEnvironment(button.Tag, CurrentEnvironment.Name);
                    break;

                case "RIDDLE":
                    CancelActivePopup(false);
                    if (int.Parse(button.Tag) == CurrentChest.ChestRiddle.RightAnswer)
                    {
                        LootChest(CurrentChest);
                        Quest q = Player.GetQuest("RIDDLE");
                        if (q != null && q.Phase == 0)
                            QuestAdvancePhase("RIDDLE");
                    }
                    else
                    {
                        Overhead(ii("Wrong answer. The chest stays locked.", "Špatná odpověď. Truhla zůstává zamčená."), Color.Red);
                    }
                    break;
            }
        }

        #endregion

        #region Starting and leaving levels

        /// <summary>
        /// The loading thread: a new game, or a saved one (StartOrLoadGameParams).
        /// </summary>
        public void StartOrLoadGame(object parameters)
        {
            StartOrLoadGameParams prm = (StartOrLoadGameParams)parameters;
            lock (Mutex_LevelProgress)
            {
                LoadingText = ii("the character", "postavu");
                Character player = new Character(Weapons);
                player.HP = player.MaxHP;
                CurrentSaveFile = null;
                if (!prm.NewGame)
                {
                    CurrentSaveFile = new Savefile();
                    CurrentSaveFile.LoadFrom(prm.Filename);
                }
                Player = player;
                LoadingPercentage = 2f;

                LoadingText = ii("the world", "svět");
                LoadAllEnvironments();
                LoadDialogues(Environs[Environ.Streamstep].Name);
                LoadingPercentage = 5f;

                int environ = prm.NewGame ? Environ.Streamstep : Environ.FromString(CurrentSaveFile.CurrentEnvironment);
                LoadingText = Environs[environ].DisplayName;
                LoadEnvironment(environ, 5f, 95f);

                if (prm.NewGame)
                {
                    Player.Location = CurrentEnvironment.GetDefaultLocationFrom("");
                    SetHeading(CurrentEnvironment.GetDefaultHeadingFrom(""));
                }
                else
                {
                    LoadingText = ii("the saved game", "uloženou hru");
                    ApplySavefileToReality(CurrentSaveFile);
                    SetHeading(Player.Rotation);
                }
                LoadingText = "";
                LoadingPercentage = 100f;
            }
        }

        /// <summary>
        /// Entering play from the loading screen.
        /// </summary>
        public void EnterInGameFromLoading()
        {
            CurrentDialogue = null;
            VoiceQueue.Clear();
            Overheads.Clear();
            HighOverheadQueue.Clear();
            CurrentHighOverhead = null;
            LastPlayerDamageOn = DateTime.Now;
            HighOverheadQueue.Add(new HighOverhead(CurrentEnvironment.DisplayName));
            if (level0Mechanical != null)
                StopSFX(level0Mechanical);
            PlaySFX_repetitive(soundMotor);
            TutorialShowHelp(ii("Press [TAB] to enter the character menu.", "Stiskněte [TAB] pro vstup do menu postavy."));
        }

        /// <summary>
        /// Moves the player into an environment (also back to Streamstep after death).
        /// </summary>
        public void Sync_TransferToEnvironment(string environment, string beforelocation)
        {
            CurrentDialogue = null;
            InFrontOf = null;
            InFrontOfCreature = null;
            LoadEnvironment(Environ.FromString(environment), 0f, 100f);
            Player.Location = CurrentEnvironment.GetDefaultLocationFrom(beforelocation);
            SetHeading(CurrentEnvironment.GetDefaultHeadingFrom(beforelocation));
            EnterEnvironment();
            HighOverheadQueue.Add(new HighOverhead(CurrentEnvironment.DisplayName));
            PlaySFX(soundTeleport);
        }

        #endregion
    }
}
