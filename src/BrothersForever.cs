/*
 * Holds the game's shared state and loads its worlds: asset handles, render effects and buffers,
 * input snapshots, and the flags for dialogue, trading, endings and online results. LoadContent
 * fills the asset fields from the content pipeline, then hands off to LoadMusic and
 * DoBasicInitialization. LoadAllEnvironments rebuilds the Environs list from two map bitmaps.
 * LoadEnvironment picks one entry by list index, merges saved progress the first time that
 * environment is loaded, and rebuilds its terrain, lighting, obstacles and NPCs while advancing
 * LoadingPercentage. EnterEnvironment then sets fog, clears projectiles and re-centres the mouse.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace BrothersForeverNS
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public partial class BrothersForever : Microsoft.Xna.Framework.Game
    {
        public const int DEFAULT_ENVIRONWISE_OBSTACLEID = 10000;

        public const float POPUP_ALFA_SPEED = 7f;

        #region Video settings

        /// <summary>
        /// Quality levels as ascending integers, from low (0) to high (2), so they can be compared
        /// by size.
        /// </summary>
        public const int VIDEOLEVEL_LOW = 0;
        public const int VIDEOLEVEL_NORMAL = 1;
        public const int VIDEOLEVEL_HIGH = 2;

        public const int CHUNKSIZE = 100;
        public const int HEAVYCHUNKSIZE = 30;
        /// <summary>
        /// Equal to float.MaxValue, the largest finite float value.
        /// </summary>
        public const float ROZPTYL_NONE = 3.402823466E+38F;
        public const float ROZPTYL_MACHINEGUN = 7f;
        #endregion

        #region Textures

        Texture2D imgPixel;
        Texture2D imgTerrainTexture;
        Texture2D imgPlayer2D;
        Texture2D imgTile2D;
        Texture2D imgGold;
        Texture2D imgClock;

        Texture2D textureBrick;
        Texture2D textureCrate;
        Texture2D textureDoor;
        Texture2D textureProjectile;
        Texture2D textureGray;
        Texture2D textureGrass;

        Texture2D imgIconDoor;
        Texture2D imgUnderInterface;
        Texture2D imgDialogueArrow;

        Texture2D imgMonsterGreen;
        Texture2D imgMonsterIce;
        Texture2D imgMonsterFire;

        Texture2D textureCeiling;
        Texture2D textureUnlockedDoor;
        Texture2D textureLockedDoor;

        Texture2D imgIconInfo;
        Texture2D imgHefaistos;

        Texture2D imgProjectileBlue;


        Texture2D imgBlueBackground;
        Texture2D imgIntroSlide;
        Texture2D imgBarEmpty;
        Texture2D imgBarBlue;
        Texture2D imgBarSuperblue;
        Texture2D imgBarGreen;
        Texture2D imgBarRed;
        Texture2D imgSidebar;
        Texture2D imgButtonUnclicked;
        Texture2D imgButtonMouseOver;
        Texture2D imgAmmoBar;
        Texture2D imgDialogBackBig;
        Texture2D imgDialogBackConfirmAlert;
        Texture2D imgDialogBackRiddle;
        Texture2D imgIconStreamstep;
        Texture2D imgIconTemple;
        Texture2D imgGiantButtonUnclicked;
        Texture2D imgGiantButtonMouseOver;

        Texture2D imgItemAmmoBox;
        Texture2D imgItemHealthBox;
        Texture2D imgItemSilverChalice;
        Texture2D imgItemAntiqueTrinket;
        Texture2D imgItemGoldfish;
        Texture2D imgItemPistol;
        Texture2D imgItemShotgun;
        Texture2D imgItemAssaultRifle;

        Texture2D imgNPC_Goldfisher;
        Texture2D imgNPC_Riddler;
        Texture2D imgNPC_Townhaller;
        List<Texture2D> WaterTextures;
        #endregion

        #region Models
        Model modelHouse;
        Model modelSkybox;
        Model modelChest;
        #endregion

        #region Sacred circle textures
        Texture2D imgSacredCircle;
        Texture2D imgBloodScreen;
        #endregion

        #region Skybox, surrounding scenery textures
        Texture2D textureSkyboxLeft;
        Texture2D textureSkyboxRight;
        Texture2D textureSkyboxTop;
        Texture2D textureSkyboxFront;
        Texture2D textureSkyboxBack;
        #endregion

        #region Fonts

        SpriteFont fontDebug;
        SpriteFont fontMedium;
        SpriteFont fontMediumBold;
        SpriteFont fontBig;
        SpriteFont fontVeryBig;
        SpriteFont fontAmmoBig;
        SpriteFont fontSmall;

        #endregion

        /// <summary>
        /// Set by LoadEnvironment and cleared to null by LoadAllEnvironments, so EnterEnvironment
        /// and SetLighting only work after an environment has been loaded.
        /// </summary>
        public Environ CurrentEnvironment;
        public int QuestSelected;
        HighOverhead CurrentHighOverhead;

        public Popup ActivePopup;

        public int FPS;
        public int UPS;
        public string FPSUPSString;
        public DateTime nextUPSCheckIn;
        Vector2 CenterScreen;

        public bool TextIsDisplayed;
        public float BlackMigration;

        BasicEffect effect;
        BasicEffect effectNoLight;
        Viewport viewport;
        Vector3 player3Dlocation;
        Matrix viewMatrix;
        Matrix projectionMatrix;

        public VertexPositionTexture[] boxData;
        public VertexPositionNormalTexture[] boxNormalData;
        public short[] boxIndices;

        public VertexPositionTexture[] billData;
        public VertexPositionNormalTexture[] billNormalData;
        public short[] billIndices;

        public VertexBuffer omniBuffer;
        public IndexBuffer omniIBuffer;

        public VertexBuffer billBuffer;
        public IndexBuffer billIBuffer;

        public VertexBuffer rectangleBuffer;
        public VertexBuffer rectangleVerticalBuffer;
        public IndexBuffer rectangleIBuffer;

        public float HoverPhase = 0f;
        public float HoverMinimum = 0f;

        float debugrotation;
        public bool NewVersionMode = false;

        public bool NoClip;

        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;
        KeyboardState newKs;
        KeyboardState oldKs;
        MouseState newMs;
        MouseState oldMs;

        DateTime levelStartedAt;
        public string CurrentSubtitle;
        public bool QualityChangeOffered;

        public int flickeringAlfa;
        public bool flickeringAlfaAscending;
        public bool EndingInProgress;
        public bool EndingIsVictory;
        public float EndingProcess = 0f;

        public Obstacle InFrontOf;
        public Monster InFrontOfCreature;
        public KeyboardInput keyInput;
        public DateTime NextPeriodicLevelUpdate;
        
        public Inventory SellerInventory;
        public bool TradingWindowOpen = false;

        public Savefile CurrentSaveFile;

        ItemNum selectedItemNum;
        Inventory selectedInventory;
        Skill selectedSkill;

        public bool ResultsSent = false;
        public int InternetGold;
        public int InternetSeconds;
        public string ResponseHighScore;
        public string InternetEqatecLog;
        public string InternetLevelID;
        public bool VictoryBlockingInput;
        public bool VictoryFanfarePlayed;
        public bool InternetResponseParsed;
        public int IRP_YourPosition;
        public int IRP_YourTimePosition;
        public List<ResultLine> IRP_GoldResults;
        public List<ResultLine> IRP_TimeResults;
        public bool BriefingJumpToActionImmediately;
        /// <summary>
        /// Written by LoadEnvironment as the loading progresses, always between the caller's start
        /// and end values.
        /// </summary>
        public float LoadingPercentage;
        public string LoadingText;

        public FSound vo0;
        public FSound vo1;

        public bool PlayerMenuDisplayed;
        public float PlayerMenuAlfa;
        public PlayerMenuTab PlayerMenuTabSelected;
        public bool PlayerMenuAlfaAscending;
        public bool PlayerMenuAlfaDescending;
        public float LVL0_TRAIN_X_POS;

        VoiceDoc CurrentVoice;
        VoiceDoc BackgroundVoice;
        FMOD.System fSystem;
        public FMOD.Sound fsoundInterkom1;
        public FMOD.Channel fCurrentChannel;
        public FMOD.Channel channelVO;
        public List<VoiceDoc> voicebankDoh;
        public List<VoiceDoc> voicebankOutOfAmmo;
        public List<VoiceDoc> voicebankHit;
        public List<VoiceDoc> voicebankDeath;
        public List<VoiceDoc> voicebankChestOpen;
        public List<VoiceDoc> voicebankLevelUp;

        SoundEffect soundMusicCalm;
        SoundEffect soundDramaticHigh;
        SoundEffect soundClick;
        SoundEffect soundDefeat;
        SoundEffect soundTeleport;
        SoundEffect soundMusicPlayer;
        SoundEffect soundNotebook;
        SoundEffect soundAmmo;
        SoundEffect soundCoin;
        SoundEffect soundShot;
        SoundEffect soundEnemyDown;
        SoundEffect soundDoor;
        SoundEffect soundMotor;
        SoundEffect soundQuestComplete;
        List<SoundEffect> soundsPlayerDamage;

        SoundEffectInstance currentMusic = null;
        SoundEffectInstance level0Mechanical;

        public Obstacle CurrentChest;
        public string RiddleQuestion;
        public DialoguePerson CurrentDialoguer;
        public DialogueNode CurrentDialogue;
        public DialogueNode DialogueNodeMouseOver;

        /// <summary>
        /// Stores the tip text and an expiry seven seconds after the call, by the local clock. A
        /// later call replaces both, so the seven seconds start again from the newest tip.
        /// </summary>
        public void TutorialShowHelp(string text)
        {
            TutorialText = text;
            TutorialTipEndsAt = DateTime.Now.AddSeconds(7f);
        }

        public string techDemoText;
        int SplashID;
        float SplashAlpha;
        bool SplashDescending;
        SLevel CurrentLevel;
        MenuButtons MouseOverButton;
        float MouseOverSlide;
        public bool IsOptionsDisplayed;
        public Map Map;

        /// <summary>
        /// Loads each asset by its name relative to the content root, with no file extension; an
        /// asset that is missing stops loading with a ContentLoadException. Music loading and basic
        /// initialization run only after every field below has been assigned, so they can use any
        /// of these textures, fonts and models.
        /// </summary>
        protected override void LoadContent()
        {
            // Create a new SpriteBatch, which can be used to draw textures.
            spriteBatch = new SpriteBatch(GraphicsDevice);

            imgBlueBackground = Content.Load<Texture2D>(@"BlueInterface\BlueBackground");
            imgIntroSlide = Content.Load<Texture2D>(@"BlueInterface\BlueIntro1");
            imgBarEmpty = Content.Load<Texture2D>(@"BlueInterface\emptyBar");
            imgBarBlue = Content.Load<Texture2D>(@"BlueInterface\blueXPbar");
            imgBarSuperblue = Content.Load<Texture2D>(@"BlueInterface\blueXPbarAlert");
            imgBarGreen = Content.Load<Texture2D>(@"BlueInterface\lifeBar");
            imgBarRed = Content.Load<Texture2D>(@"BlueInterface\redBar");
            imgSidebar = Content.Load<Texture2D>(@"BlueInterface\sidebar");
            imgButtonUnclicked = Content.Load<Texture2D>(@"BlueInterface\buttonUnclicked");
            imgButtonMouseOver = Content.Load<Texture2D>(@"BlueInterface\buttonClicked");
            imgAmmoBar = Content.Load<Texture2D>(@"BlueInterface\ammo");
            imgDialogBackBig = Content.Load<Texture2D>(@"BlueInterface\bigDialogueBackground");
            imgDialogBackConfirmAlert = Content.Load<Texture2D>(@"BlueInterface\dialogYesNoBackground");
            imgDialogBackRiddle = Content.Load<Texture2D>(@"BlueInterface\dialogRiddleBackground");
            imgIconStreamstep = Content.Load<Texture2D>(@"BlueInterface\dungeonStreamstep");
            imgIconTemple = Content.Load<Texture2D>(@"BlueInterface\dungeonAbandonedTemple");
            imgGiantButtonMouseOver = Content.Load<Texture2D>(@"BlueInterface\levelupButtonClicked");
            imgGiantButtonUnclicked = Content.Load<Texture2D>(@"BlueInterface\levelupButton");

            imgItemAmmoBox = Content.Load<Texture2D>(@"Items\ammoBox");
            imgItemHealthBox = Content.Load<Texture2D>(@"Items\healthBox");
            imgItemSilverChalice = Content.Load<Texture2D>(@"Items\chalice");
            imgItemAntiqueTrinket = Content.Load<Texture2D>(@"Items\antiqueTrinket");
            imgItemGoldfish = Content.Load<Texture2D>(@"Items\goldfish");
            imgItemPistol = Content.Load<Texture2D>(@"Items\pistol");
            imgItemShotgun = Content.Load<Texture2D>(@"Items\shotgun");
            imgItemAssaultRifle = Content.Load<Texture2D>(@"Items\assaultRifle");

            imgPixel = Content.Load<Texture2D>(@"pixel");
            imgTerrainTexture = Content.Load<Texture2D>(@"TerrainTexture");

            imgTile2D = Content.Load<Texture2D>(@"Tile2D");
            imgIconInfo = Content.Load<Texture2D>(@"Info");
            imgPlayer2D = Content.Load<Texture2D>(@"Player2D");
            imgProjectileBlue = Content.Load<Texture2D>(@"ProjectileBLue");

            imgIconDoor = Content.Load<Texture2D>(@"DoorIcon");
            imgMonsterGreen = Content.Load<Texture2D>(@"Green Monster");
            imgMonsterIce = Content.Load<Texture2D>(@"Blue Monster");
            imgMonsterFire = Content.Load<Texture2D>(@"FireMonster");
            imgUnderInterface = Content.Load<Texture2D>(@"Underinterface");
            imgDialogueArrow = Content.Load<Texture2D>(@"DialogueArrow");

            fontBig = Content.Load<SpriteFont>(@"Fonts\BigFont");
            fontMedium = Content.Load<SpriteFont>(@"Fonts\MediumFont");
            fontVeryBig = Content.Load<SpriteFont>(@"Fonts\VeryBigFont");
            fontMediumBold = Content.Load<SpriteFont>(@"Fonts\MediumBoldFont");
            fontDebug = Content.Load<SpriteFont>(@"Fonts\DebugFont");
            fontAmmoBig = Content.Load<SpriteFont>(@"Fonts\AmmoBigFont");
            fontSmall = Content.Load<SpriteFont>(@"Fonts\SmallFont");

            textureCrate = Content.Load<Texture2D>(@"Textures\Crate");
            textureProjectile = Content.Load<Texture2D>(@"Textures\Projectile");
            textureCeiling = Content.Load<Texture2D>(@"Textures\textureCeiling");
            textureDoor = Content.Load<Texture2D>(@"Textures\Door");
            textureBrick = Content.Load<Texture2D>(@"Textures\Brick");
            textureUnlockedDoor = Content.Load<Texture2D>(@"Textures\ulock");
            textureLockedDoor = Content.Load<Texture2D>(@"Textures\locklock");
            textureGray = Content.Load<Texture2D>(@"Textures\GrayTile");

            imgGold = Content.Load<Texture2D>(@"Gold");
            imgClock = Content.Load<Texture2D>(@"Clock");

            imgSacredCircle = Content.Load<Texture2D>(@"Textures\Circle");
            imgBloodScreen = Content.Load<Texture2D>(@"bloodscreen");

            imgHefaistos = Content.Load<Texture2D>(@"Héfaistos");

            imgNPC_Goldfisher = Content.Load<Texture2D>(@"Characters\Goldfisher");
            imgNPC_Riddler = Content.Load<Texture2D>(@"Characters\Riddler");
            imgNPC_Townhaller = Content.Load<Texture2D>(@"Characters\Townhaller");

            textureGrass = Content.Load<Texture2D>(@"Grass");
            // The water textures are kept in a list in a fixed order, so index 0, 1 and 2 always
            // refer to Water, Water2 and Water3.
            WaterTextures = new List<Texture2D>();
            WaterTextures.Add(Content.Load<Texture2D>(@"Textures\Water"));
            WaterTextures.Add(Content.Load<Texture2D>(@"Textures\Water2"));
            WaterTextures.Add(Content.Load<Texture2D>(@"Textures\Water3"));

            textureSkyboxLeft = Content.Load<Texture2D>(@"Skybox\skleft");
            textureSkyboxRight = Content.Load<Texture2D>(@"Skybox\skright");
            textureSkyboxTop = Content.Load<Texture2D>(@"Skybox\sktop");
            textureSkyboxFront = Content.Load<Texture2D>(@"Skybox\skfront");
            textureSkyboxBack = Content.Load<Texture2D>(@"Skybox\skback");

            // Models are loaded after every texture; none of the texture loads depend on them.
            modelHouse = Content.Load<Model>(@"Models\NewHouse");
            modelSkybox = Content.Load<Model>(@"sbox\skybox");
            modelChest = Content.Load<Model>(@"Models\chestN1");

            // Load music.
            LoadMusic();

            // Do initialization.
            DoBasicInitialization();
        }

        /// <summary>
        /// Reports progress as start + (end - start) * fraction at each stage. For example, with
        /// start 20 and end 60, the 0.6 stage gives 20 + 40 * 0.6 = 44, and the last stage gives
        /// exactly 60. The id is a position in Environs, so the list must already be filled.
        /// </summary>
        public void LoadEnvironment(int id, float startpercentage, float endpercentage)
        {
            CurrentEnvironment = Environs[id];
            // The factor of 0 makes the first reported value exactly startpercentage.
            LoadingPercentage = startpercentage + (endpercentage - startpercentage) * 0f;

            // Saved progress is merged only when the environment is loaded for the first time and
            // a save file exists. Deaths are matched by environment name, and only the monster IDs
            // are recorded.
            if (!CurrentEnvironment.LoadedIntoMemory && CurrentSaveFile != null)
            {
                foreach (Savedmonsterdeath sm in CurrentSaveFile.DeadInactiveMonsters)
                {
                    if (sm.Environment == CurrentEnvironment.Name)
                        CurrentEnvironment.DeadMonsters.Add(sm.ID);
                }
            }
            LoadingPercentage = startpercentage + (endpercentage - startpercentage) * 0.1f;

            #region Level-specific Loads
            // Only the two known ids get a level-specific loader. Each loader returns the
            // environment to use, which replaces CurrentEnvironment. Any other id skips this step.
            if (id == Environ.Streamstep)
            {
                CurrentEnvironment = LoadStreamstep(CurrentEnvironment);
            }
            else if (id == Environ.AbandonedTemple)
            {
                CurrentEnvironment = LoadAbandonedTemple(CurrentEnvironment);
            }
            #endregion

            LoadingPercentage = startpercentage + (endpercentage - startpercentage) * 0.6f;
            LoadMap();

            LoadingPercentage = startpercentage + (endpercentage - startpercentage) * 0.7f;
            // Restores saved structures on the same first-load-with-save condition as the dead
            // monsters, after the level loader and LoadMap have run.
            if (!CurrentEnvironment.LoadedIntoMemory && CurrentSaveFile != null)
            {
                #region Structures (chests, doors)
                foreach (Savedobstacle so in CurrentSaveFile.Obstacles)
                {
                    if (so.Environment == CurrentEnvironment.Name)
                    {
                        // A saved ID of -1 marks a corpse. It is rebuilt as a new monster with
                        // fixed stats, its saved inventory is attached, and it is added as a new
                        // structure instead of being matched to an existing one.
                        if (so.ID == -1)
                        {
                            Monster m = new Monster(-1, so.MonsterName, so.Location.X, so.Location.Y, false, 35, false,
                                GetTextureByMonsterName(so.MonsterName), 18, 2, 2f, 1f, 1f, 4f);
                            CurrentEnvironment.Structures.Add(LayCorpse(m, InventoryFromSavedInventory(so.Inventory)));
                        }
                        else
                        {
                            // Every structure whose ID matches the saved ID receives the saved
                            // state. A saved entry that matches no structure is ignored.
                            foreach (Obstacle o in CurrentEnvironment.Structures)
                            {
                                if (o.ID == so.ID)
                                {
                                    o.Inventory = InventoryFromSavedInventory(so.Inventory);
                                    o.Open = so.Open;
                                    // An open chest starts with a small ClosingPhase, so it is
                                    // restored in the opened position rather than playing its
                                    // opening again.
                                    if (o.Open)
                                        o.ClosingPhase = 0.05f;
                                    o.Locked = so.Locked;
                                    // A RiddleID of -1, or an index at or past Riddles.Count,
                                    // leaves the chest with no riddle.
                                    o.ChestRiddle = (Riddles.Count > so.RiddleID && so.RiddleID != -1) ? Riddles[so.RiddleID] : null;
                                }
                            }
                        }
                    }
                }
                #endregion
            } // NEW chest inventories

            // The saved active monsters replace the level's NPCs only when the save was made
            // inside this environment. Otherwise the NPCs set up by the level loader stay as they
            // are.
            if (!CurrentEnvironment.LoadedIntoMemory && CurrentSaveFile != null && CurrentSaveFile.CurrentEnvironment == CurrentEnvironment.Name)
            {
                // Clearing first stops the saved monsters from being added next to the ones the
                // level already created.
                CurrentEnvironment.NPCs.Clear();

                foreach (Savedmonster sm in CurrentSaveFile.ActiveMonsters)
                {
                    CurrentEnvironment.NPCs.Add(CreateNewMonster(sm.ID, sm.Location.X, sm.Location.Y, sm.Type, sm.HP, sm.Alert));
                }
            }
            LoadingPercentage = startpercentage + (endpercentage - startpercentage) * 0.8f;

            // Emptying Chunks makes the terrain build start from an empty list every time,
            // including on later calls for an environment that is already loaded.
            CurrentEnvironment.Chunks.Clear();
            LoadAndConstruct3DTerrain();

            LoadingPercentage = startpercentage + (endpercentage - startpercentage) * 0.9f;

            //Lights
            SetLighting(CurrentEnvironment);

            LoadingPercentage = startpercentage + (endpercentage - startpercentage) * 0.95f;
            //Monsters
            LoadObstacles();
            LoadNPCs();

            // The flag is set only after every stage has finished. Later calls for this
            // environment skip all save merging, but still rebuild the terrain, lighting,
            // obstacles and NPCs.
            CurrentEnvironment.LoadedIntoMemory = true;
            LoadingPercentage = startpercentage + (endpercentage - startpercentage) * 1f;
        }

        /// <summary>
        /// Changes only the lit effect; effectNoLight is left as it is. Indoors, a 0.6 grey ambient
        /// light is used and both directional lights are switched off. Outdoors, a brighter 0.65
        /// ambient light is used and a yellow light shines along (-1, -1, 0), that is downward and
        /// toward negative X. DirectionalLight1 is not touched outdoors, so it keeps whatever state
        /// it had before.
        /// </summary>
        private void SetLighting(Environ environ)
        {
            if (environ.Indoors)
            {
                effect.LightingEnabled = true;
                effect.AmbientLightColor = new Vector3(0.6f, 0.6f, 0.6f);
                effect.DirectionalLight0.Enabled = false;
                effect.DirectionalLight1.Enabled = false;
            }
            else
            {
                effect.LightingEnabled = true;
                effect.AmbientLightColor = new Vector3(0.65f, 0.65f, 0.65f);
                effect.DirectionalLight0.DiffuseColor = new Vector3(1f, 1f, 0f);
                effect.DirectionalLight0.SpecularColor = new Vector3(0.2f, 0.2f, 0f);
                effect.DirectionalLight0.Direction = new Vector3(-1f, -1f, 0f);
                effect.DirectionalLight0.Enabled = true;
            }
        }

        /// <summary>
        /// Riddles are loaded first, and the Obstacles and Monsters lists and the current
        /// environment are reset. The Environs list is then rebuilt in a fixed order: Streamstep
        /// first, Abandoned Temple second. A position in this list is the id that LoadEnvironment
        /// reads through Environs[id].
        /// </summary>
        public void LoadAllEnvironments()
        {
            LoadAllRiddles();

            Obstacles = new List<Obstacle>();
            Monsters = new List<Monster>();

            CurrentEnvironment = null;

            Environs.Clear();

            Texture2D streamstepTexture;
            // The path is relative to the working directory. FileMode.Open throws if the bitmap is
            // missing. The using block disposes the stream once the texture has been created from
            // it.
            using (FileStream streamstepBitmap = new FileStream(@"./Data/Maps/Streamstep.bmp", FileMode.Open))
                streamstepTexture = Texture2D.FromStream(graphics.GraphicsDevice, streamstepBitmap);

            Texture2D templeTexture;
            using (FileStream templeBitmap = new FileStream(@"./Data/Maps/Temple.bmp", FileMode.Open))
                templeTexture = Texture2D.FromStream(graphics.GraphicsDevice, templeBitmap);

            // The environment names are compared as exact strings elsewhere: against the
            // environment stored in saved entries, and against "Abandoned Temple" in
            // EnterEnvironment. Renaming one breaks those matches.
            Environ Streamstep = new Environ(@"Streamstep", streamstepTexture, imgIconStreamstep);
            Environs.Add(Streamstep);

            Environ Temple = new Environ(@"Abandoned Temple", templeTexture, imgIconTemple);
            Environs.Add(Temple);
        }
        #region Init
        /// <summary>
        /// Must run after LoadEnvironment, because it reads CurrentEnvironment without checking for
        /// null. The projection is reset first, and the mouse is re-centred last.
        /// </summary>
        public void EnterEnvironment()
        {
            ResetProjection();
            if (CurrentEnvironment.Indoors)
            {
                #region Create local lighting
                // Applies black linear fog to both effects. Objects nearer than 40 units are
                // unfogged, objects farther than 110 units are fully black, and in between they
                // fade; for example, an object at 75 units is half fogged.
                effect.FogEnabled = true;
                effect.FogColor = new Vector3(0f, 0f, 0f);
                effect.FogStart = 40f;
                effect.FogEnd = 110f;
                effectNoLight.FogEnabled = true;
                effectNoLight.FogColor = new Vector3(0f, 0f, 0f);
                effectNoLight.FogStart = 40f;
                effectNoLight.FogEnd = 110f;
                #endregion
            }
            else
            {
                // Fog is switched off on both effects outdoors, so no indoor fog carries over when
                // moving from an indoor environment to an outdoor one.
                effect.FogEnabled = false;
                effectNoLight.FogEnabled = false;
            }

            // Entering the temple while the CHALICE quest is at phase 0 moves that quest to its
            // next phase. Nothing happens if the player does not have the quest or it is at
            // another phase.
            if (CurrentEnvironment.Name == "Abandoned Temple")
            {
                Quest chaliceQuest =Player.GetQuest("CHALICE");
                if (chaliceQuest != null && chaliceQuest.Phase == 0)
                    QuestAdvancePhase("CHALICE");
            }

            #region flush stuff

            // Projectiles from the previous environment are discarded so that none appear in the
            // new one.
            Projectiles.Clear();

            #endregion
            ResetMouseToCenterAndNoRotation();
        }
        #endregion
    }
}
