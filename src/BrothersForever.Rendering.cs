/*
 * Draws wrapped and aligned text, the 3D scene and the minimap, and adds the abandoned temple's
 * chest and exit, as part of the game class. DrawString splits text into lines and has
 * ProcessLines word-wrap and measure them in place, then aligns each line in the rectangle and
 * draws it. DrawD3D draws the skybox when outdoors, then terrain chunks, doors and other
 * obstacles, then monsters sorted far to near, then projectiles. These passes share the basic
 * effect, the view and projection matrices and one 24-vertex, 12-triangle vertex and index buffer
 * pair. DrawMinimap marks corpses, houses and monsters over a slice of the current environment's
 * minimap texture, and the fields hold state and tuning values shared across the class.
 */
using System;
using System.Collections;using System.Collections.Specialized; using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Xml.Serialization;
using System.Xml.Linq;

namespace BrothersForeverNS
{
    public partial class BrothersForever : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// SetResolution keeps these two in step with the back-buffer size it applies.
        /// </summary>
        int SCREENWIDTH = 1024; int SCREENHEIGHT = 768;
        /// <summary>
        /// Draws text inside r and returns its measured block size through textBounds; for null or
        /// empty text it draws nothing and textBounds stays equal to r.
        /// </summary>
        public static void DrawString(SpriteBatch sb, SpriteFont fnt, string text, Rectangle r, Color col, TextAlignment align, bool performWordWrap, Vector2 offset, out Rectangle textBounds)
        {
            textBounds = r;
            if (text == null) return;
            if (text == "") return;
            StringCollection lines = new StringCollection();
            // Splits on the two-character sequence backslash-n (the @ string is not an escape), on
            // the platform newline and on a real newline character, keeping empty pieces so blank
            // lines still take up a row.
            lines.AddRange(text.Split(new string[] { @"\n", Environment.NewLine, "\n" }, StringSplitOptions.None));

            // ProcessLines rewrites lines in place when wrapping, so the draw loop below iterates
            // the wrapped lines, not the raw pieces.
            Rectangle r2; lock (lines) r2 = ProcessLines(fnt, r, performWordWrap, lines); // size of the block of text that we want to render

            Vector2 pos = new Vector2(r.X, r.Y);
            int xAlignment = 0;
            switch (align)
            {
                case TextAlignment.Bottom:
                    // The bottom cases place the block so its last line ends at r.Bottom.
                    pos.Y = r.Bottom - r2.Height;
                    xAlignment = 1; //center
                    break;
                case TextAlignment.BottomLeft:
                    pos.Y = r.Bottom - r2.Height;
                    xAlignment = 0;
                    break;
                case TextAlignment.BottomRight:
                    pos.Y = r.Bottom - r2.Height;
                    xAlignment = 2;
                    break;
                case TextAlignment.Left:
                    // Centers vertically with integer division, e.g. r.Height 100 and block height
                    // 40 give r.Y + 50 - 20 = r.Y + 30.
                    pos.Y = r.Y + (r.Height / 2 - r2.Height / 2);
                    xAlignment = 0;
                    break;
                case TextAlignment.Middle:
                    pos.Y = r.Y + (r.Height / 2 - r2.Height / 2);
                    xAlignment = 1; //center
                    break;
                case TextAlignment.Right:
                    pos.Y = r.Y + (r.Height / 2 - r2.Height / 2);
                    xAlignment = 2;
                    break;
                // The top cases keep pos.Y at r.Y.
                case TextAlignment.Top:
                    xAlignment = 1; //center
                    break;
                case TextAlignment.TopLeft:
                    xAlignment = 0;
                    break;
                case TextAlignment.TopRight:
                    xAlignment = 2;
                    break;
            }

            // Each line is aligned horizontally on its own width, so centered and right-aligned
            // lines form ragged edges rather than one block edge.
            for (int i = 0; i < lines.Count; i++)
            {
                string lineOfText = lines[i];

                Vector2 lineSize = fnt.MeasureString(lineOfText);
                switch (xAlignment)
                {
                    case 0: pos.X = r.X; break;
                    case 1: pos.X = r.X + (r.Width / 2 - lineSize.X / 2); break;
                    case 2: pos.X = r.Right - lineSize.X; break;
                }
                // Stops at the first line whose full line spacing would pass the rectangle's
                // bottom, so overflow is cut off rather than drawn outside r.
                if (pos.Y + fnt.LineSpacing > r.Y + r.Height) break; //finish drawing out of bounds
                // Truncates to whole pixels so the glyphs are not drawn at fractional positions.
                pos = new Vector2((int)pos.X, (int)pos.Y);

                sb.DrawString(fnt, lineOfText, pos + offset, col);
                pos.Y += fnt.LineSpacing;
            }
            // r2 keeps r's X and Y but carries the measured width and height, not the aligned draw
            // position.
            textBounds = r2;
        }
        /// <summary>
        /// Word-wraps lines in place and returns r's position with the width of the widest line and
        /// the height of line count times LineSpacing. An overlong line stays at the same index and
        /// loses its last word on each pass until it fits or has no space left. A line with no
        /// space is kept whole even if wider than r.
        /// </summary>
        internal static Rectangle ProcessLines(SpriteFont fnt, Rectangle r, bool performWordWrap, StringCollection lines)
        {
            // use string objects and string manipulation functions to break the text into words...
            Rectangle textBounds = r;
            textBounds.Width = 0;
            textBounds.Height = 0;
            // combined is true while line i + 1 was made by wrapping line i, so further moved
            // words are prepended to it instead of opening a new line. It goes false whenever a
            // line is accepted, so a word is never merged into a separate line of the caller's
            // text.
            int i = 0; bool combined = false;
            while (i < lines.Count)
            {
                string lineOfText = lines[i];
                Vector2 lineSize = fnt.MeasureString(lineOfText);
                if (performWordWrap && lineSize.X > r.Width) //line too long? bounds exceeded
                {
                    string lineOfTextTrimmed = lineOfText;
                    string RemainedTrailingSpace = "";
                    // After a previous pass the cut line keeps its trailing space; trimming it
                    // lets LastIndexOf find the space before the next word, and the removed space
                    // is put back between that word and the words already moved.
                    if (lineOfText.EndsWith(" ")) //remove end-of-line spaces to determine how we'll break the line
                    {
                        RemainedTrailingSpace = " ";
                        // TrimEnd with an empty character array trims all trailing whitespace, not
                        // only spaces.
                        lineOfTextTrimmed = lineOfText.TrimEnd(new char[] { });
                    }

                    int lastSpaceIndex = lineOfTextTrimmed.LastIndexOf(" ");
                    if (lastSpaceIndex != -1) //at least one whitespace became available
                    {
                        string wordTrimmed = lineOfTextTrimmed.Substring(lastSpaceIndex + 1);
                        // Example with a width that fits only "aaa ": "aaa bbb ccc" appends "ccc"
                        // and leaves "aaa bbb ", then the next pass prepends "bbb " to give "bbb
                        // ccc", then "aaa " fits and i moves on to wrap "bbb ccc" the same way.
                        if (i == lines.Count - 1)
                        {
                            lines.Add(wordTrimmed);
                            combined = true;
                        }
                        else
                        {
                            if (combined) lines[i + 1] = wordTrimmed + RemainedTrailingSpace + lines[i + 1]; //pass the word onto next line
                            else lines.Insert(i + 1, wordTrimmed);
                            combined = true;
                        }
                        // Keeps the space after the last remaining word, so the measured width
                        // includes one trailing space.
                        lines[i] = lineOfTextTrimmed.Substring(0, (lastSpaceIndex + 1)); //cure the overlong line
                    }
                    else //no whitespaces => we still can't bring the line multi, because there's no whitespace to break at
                    {
                        // Counts the unbreakable line at its full width, so the returned width can
                        // exceed r.Width.
                        combined = false;
                        lineSize = fnt.MeasureString(lines[i]);
                        if (lineSize.X > textBounds.Width) textBounds.Width = (int)lineSize.X;
                        textBounds.Height += fnt.LineSpacing;
                        i++;
                    }
                }
                else
                {
                    // A line that fits, or any line when wrapping is off, is measured and counted
                    // unchanged.
                    combined = false;
                    lineSize = fnt.MeasureString(lines[i]);
                    if (lineSize.X > textBounds.Width) textBounds.Width = (int)lineSize.X;
                    textBounds.Height += fnt.LineSpacing;
                    i++;
                }
            }
            return textBounds;
        }

        /// <summary>
        /// Loads the temple map file into the given environment and returns that same instance. The
        /// chest and exit are added only when LoadedIntoMemory is false after loading.
        /// </summary>
        public Environ LoadAbandonedTemple(Environ environ)
        {
            ProcessMapFile(environ, @"./Data/Maps/Temple.xml");
            if (!environ.LoadedIntoMemory)
            {
                // The chest holds a single silver chalice; Recalc is called after the direct
                // Items.Add.
                Inventory chestContent = new Inventory(100);
                chestContent.Items.Add(Item.SilverChalice);
                chestContent.Recalc();
                bool chaliceAvailable = true;
                Quest chaliceQuest = Player.GetQuest("CHALICE");
                // The chalice is offered only while the CHALICE quest is missing or below phase 2.
                if (chaliceQuest != null && chaliceQuest.Phase >= 2) chaliceAvailable = false;
                // Uses the first position tagged MAINCHEST in the map; the chest takes the base
                // obstacle id and the exit the next one.
                environ.Structures.Add(CreateNewChest(DEFAULT_ENVIRONWISE_OBSTACLEID, environ.Tags["MAINCHEST"][0], true, -1, chestContent, chaliceAvailable));
                // The exit is a House named "Exit", which DrawD3D always draws as a textured box
                // rather than the house model, sized 1 by 4 tiles at the first EXIT tag.
                Obstacle exit = new Obstacle(DEFAULT_ENVIRONWISE_OBSTACLEID + 1, "Exit", ObstacleType.House, PolickoToVector2(environ.Tags["EXIT"][0]), new Vector2(1f, 4f), 0f, textureDoor, environ.CeilingLevel, "Streamstep", null, null, "");
                environ.Structures.Add(exit);
            }
            return environ;
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();
        }

        public DateTime TutorialTipEndsAt = DateTime.Now;
        public string TutorialText = "";

        /// <summary>
        /// The player whose location, heading and quests the rendering, minimap and temple setup
        /// read.
        /// </summary>
        private Character Player = new Character();

        public string TextTextDisplayed = ""; public string TextCaptionDisplayed = "";

        public List<Environ> Environs = new List<Environ>();

        private List<Obstacle> Obstacles = new List<Obstacle>();
        private List<Projectile> Projectiles = new List<Projectile>();

        public List<HighOverhead> HighOverheadQueue = new List<HighOverhead>();
        public List<Monster> Monsters = new List<Monster>();
        public float MONSTER_MINDISTANCE_TO_PLAYER = 1.7f;

        public List<Popup> PopupStack = new List<Popup>();

        public int LastFPS = 60;
        private DrawMode DrawMode = BrothersForeverNS.DrawMode.D3D;
        private int TILESIZE = 80;
        private int TILESIZE3D = 2;
        public bool BlackMigrationUp = true;
        public DateTime NextWaterChange = DateTime.Now;
        public int RIGHTBARSIZE = 150;
        private float PLAYER_CAMERA_HEIGHT = 7f;
        public float HoverMaximum = 0.2f;
        public bool HoverUp = true;
        public float DISAPPEARANCE_DISTANCE = 70f;
        /// <summary>
        /// A 100 by 100 grid of transform matrices allocated once with the game object.
        /// </summary>
        private Matrix[,] instanceTransforms = new Matrix[100, 100];
        public TextureID CurrentWaterTextureID = TextureID.Water;
        public DateTime NextWaterIDChange = DateTime.Now;
        public float SunAngle = 45f;
        public float SunSpeedPerSecond = 1f;

        private Screen CurrentScreen = Screen.Menu;
        private Screen TargetScreen = Screen.Menu;
        private bool SplashAscending = true; private DateTime SplashNextChangeOn = DateTime.Now.AddSeconds(1);
        private float SPLASHSPEED = 1.5f;
        public string CurrentTip = "";
        private Dictionary<WeaponID, Weapon> Weapons = new Dictionary<WeaponID, Weapon>();
        /// <summary>
        /// One second.
        /// </summary>
        public TimeSpan PeriodicLevelUpdatesOncePer = new TimeSpan(0, 0, 1);

        public string QUICKSAVE_FILENAME = @"./Saves/Quicksave.xml";
        public float FIRE_CHARGE = 0.9f;
        public float PROJECTILE_VITESSE = 0.8f;
        private DateTime NextEquatecSendIn = DateTime.Now;
        public float RECHARGE_SPEED = 16f;
        public float MONSTER_RECHARGE_SPEED = 4f;
        public float MONSTER_VITESSE = 2f;
        public int flickeringAlfaMaximum = 255;
        public int flickeringAlfaMinimum = 100;
        public int flickeringAlfaSpeed = 5;
        public bool DeathPossible = true;
        public float REGENERATION_DELAY = 3f;
        public float REGENERATION_RATE = 2f;
        public float PROJECTILE_SCALE = 4f;
        public float PROJECTILE_BASIC_Y = 3.5f;
        public float DOORCLOSESPEED = 2f;
        public int WALLHEIGHT = 4;
        public int AMMOKIT_NUMBEROFAMMO = 70;
        public float BOUNDING_SIZE = 0.1f;
        public float LIMITED_BOUNDING_SIZE = 0.5f;
        public int OLDVIDEOLEVEL = -1;
        public float MERCHANT_SELL_FOR_PRICE_TIMES = 1.2f;
        public float MERCHANT_BUY_FOR_PRICE_TIMES = 0.8f;
        public DateTime LastPlayerDamageOn = DateTime.Now;
        public DateTime GoldDisplayedUntil = DateTime.Now;
        public float OVERHEAD_SCALEDOWN_RATE = 3f;
        public List<Overhead> Overheads = new List<Overhead>();
        /// <summary>
        /// A lock object shared by code that uses it for internet work; this class's code takes no
        /// lock on it here.
        /// </summary>
        public object MutexInternet = new object();
        /// <summary>
        /// The default name is literal text, kept as it stands.
        /// </summary>
        public string InternetName = "jméno";
        public List<Riddle> Riddles = new List<Riddle>();
        private object Mutex_LevelProgress = new object();
        public float ENDING_PROCESS_RATE = 0.5f;
        public List<VoiceDoc> VoiceQueue = new List<VoiceDoc>();
        public string settingsFilename = "settings.xml";
        public GameSettings globalSettings = default(GameSettings);
        public List<Resolution> Resolutions = new List<Resolution>();
        public string THISFOLDER = ".";
        public string LastSubtitle = "";
        public int MINIMUM_TOWNHALL_AMMO_LEVEL = 50;
        public Dictionary<string, DialoguePerson> DialoguePersons = new Dictionary<string, DialoguePerson>();

        public string FeedbackText = String.Empty, SubmittableFeedbackText = String.Empty;

        public BrothersForever()
        {
            // XNA requires the GraphicsDeviceManager to be created in the Game constructor, before
            // the device is set up.
            graphics = new GraphicsDeviceManager(this);
            Window.Title = "Streamstep Tech Demo";
            IsMouseVisible = true;
            Content.RootDirectory = "Content";
            // The keyboard input helper is bound to this game's window.
            keyInput = new KeyboardInput(Window);
        }

        public void SetResolution(int w, int h)
        {
            SCREENWIDTH = w;
            SCREENHEIGHT = h;
            graphics.PreferredBackBufferWidth = w;
            graphics.PreferredBackBufferHeight = h;
            // ApplyChanges makes the new back-buffer size take effect now instead of waiting for
            // the device to be reset.
            graphics.ApplyChanges();
        }

        /// <summary>
        /// DrawD3D skips its terrain, obstacle, monster sorting, monster and projectile passes when
        /// the matching flag here is false.
        /// </summary>
        public bool executeCalculateReach = true;
        public bool executeDrawMonsters = true;
        public bool executeDrawObstacles = true;
        public bool executeDrawProjectiles = true;
        public bool executeDrawTerrain = true;
        public bool executeSortMonsters = true;
        public bool executeDrawHUD = true;
        /// <summary>
        /// Draws the 3D world only in the D3D or DallD draw modes; other modes draw nothing here.
        /// Pass order matters: opaque terrain and obstacles come first, then the far-to-near
        /// monster billboards, then projectiles, so depth testing and drawing order hide surfaces
        /// behind nearer ones.
        /// </summary>
        private void DrawD3D()
        {
            if ((DrawMode == DrawMode.D3D) || (DrawMode == DrawMode.DallD))
            {
                // Depth testing is re-enabled because sprite drawing between frames can leave a
                // different depth state on the device.
                GraphicsDevice.DepthStencilState = DepthStencilState.Default;
                ResetProjection();

                //render skybox first, and then the terrain
                if (CurrentEnvironment.Indoors == false) RenderSkybox(); //$heavy
                // Wrapping linear sampling lets textures repeat across surfaces whose texture
                // coordinates exceed 0 to 1.
                GraphicsDevice.SamplerStates[0] = SamplerState.LinearWrap;
                effect.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
                effect.TextureEnabled = true;

                float headingAngle = (float)Math.Atan2(Player.Heading.Y, Player.Heading.X);
                if (headingAngle < 0) headingAngle = (float)(2 * Math.PI) - (-headingAngle); //convert negatives to positives for future comparison (1.9  > -1.9) is false
                effect.View = viewMatrix;
                effect.Projection = projectionMatrix;
                effectNoLight.View = viewMatrix;
                effectNoLight.Projection = projectionMatrix;

                if (executeDrawTerrain)
                {
                    effect.Texture = imgTerrainTexture;
                    // Each terrain chunk has its own vertex buffer, index buffer and world matrix,
                    // set before its draw call.
                    foreach (Masschunk item in CurrentEnvironment.Chunks)
                    {
                        effect.World = item.Matrix;
                        GraphicsDevice.SetVertexBuffer(item.VB);
                        GraphicsDevice.Indices = item.IB;
                        effect.CurrentTechnique.Passes[0].Apply();
                        GraphicsDevice.DrawIndexedPrimitives(Microsoft.Xna.Framework.Graphics.PrimitiveType.TriangleList, 0, 0, item.VCount, 0, item.PrimitiveCount);
                    }
                }

                if (executeDrawObstacles)
                {

                    foreach (Obstacle o in Obstacles) //render doors
                    {
                        if (o.Type == ObstacleType.Door)
                        {
                            // A rotation under 0.5 counts as an unrotated door; the 10% shrink is
                            // applied to the other axis each way, so a door box is slightly
                            // narrower than its tile footprint on one side.
                            float offsetscaleX = o.Rotation < 0.5f ? 1.00f : 0.90f;
                            float offsetscaleY = o.Rotation < 0.5f ? 0.90f : 1.00f;

                            // The box spans from the door's base altitude up to the ceiling, and
                            // its centre sits halfway between them; X and Z are centred on the
                            // door's footprint and scaled to world units by TILESIZE3D.
                            Matrix transformation = Matrix.CreateScale(o.Size.X * offsetscaleX, CurrentEnvironment.CeilingLevel - o.BasicAltitude, o.Size.Y * offsetscaleY) * Matrix.CreateTranslation((o.Location.X + (o.Size.X / 2)) * TILESIZE3D, (o.BasicAltitude + o.ModelYAdditionalTranslation + ((CurrentEnvironment.CeilingLevel - o.BasicAltitude) / 2)) * TILESIZE3D, (o.Location.Y + (o.Size.Y / 2)) * TILESIZE3D);
                            effect.Texture = textureDoor;

                            effect.World = transformation;
                            effect.CurrentTechnique.Passes[0].Apply();
                            GraphicsDevice.SetVertexBuffer(omniBuffer);
                            GraphicsDevice.Indices = omniIBuffer;
                            // The shared mesh is drawn as 24 vertices and 12 triangles, the same
                            // call used for every box in this method.
                            GraphicsDevice.DrawIndexedPrimitives(Microsoft.Xna.Framework.Graphics.PrimitiveType.TriangleList, 0, 0, 24, 0, 12);

                            // Equals 4 times ClosingPhase minus 3, floored at 0: a phase of 1
                            // gives 1, 0.875 gives 0.5 and 0.75 or less gives 0.
                            float enlarge = Math.Max(0, o.ClosingPhase - (1 - o.ClosingPhase) * 3);
                            Texture2D img = textureUnlockedDoor;
                            if (o.Locked) img = textureLockedDoor;
                            if (o.Rotation < 0.5f)
                            {
                                // The Y translation is divided by enlarge and then the whole
                                // matrix is scaled by enlarge, so the icon's height grows with
                                // enlarge while its position returns to (3 + altitude) times
                                // TILESIZE3D. Two icons are placed 0.3 tile before and 1.3 tiles
                                // past the closed location, one on each face of the door.
                                Draw3DverticalRectangle(Matrix.CreateTranslation(new Vector3((o.ClosedLocation.X + (o.Size.X / 4) + 0.5f) * TILESIZE3D, (3 + o.BasicAltitude) * TILESIZE3D / enlarge, (o.ClosedLocation.Y - 0.3f) * TILESIZE3D)) * Matrix.CreateScale(1, enlarge, 1), img);
                                Draw3DverticalRectangle(Matrix.CreateTranslation(new Vector3((o.ClosedLocation.X + (o.Size.X / 4) + 0.5f) * TILESIZE3D, (3 + o.BasicAltitude) * TILESIZE3D / enlarge, (o.ClosedLocation.Y + 1.3f) * TILESIZE3D)) * Matrix.CreateScale(1, enlarge, 1), img);
                            }
                            else
                            {
                                // Turns the icons a quarter turn so they face along X for doors
                                // with the other rotation.
                                Matrix rot = Matrix.CreateRotationY((float)(Math.PI / 2));
                                Draw3DverticalRectangle(rot * Matrix.CreateTranslation(new Vector3((o.ClosedLocation.X - 0.3f) * TILESIZE3D, (o.BasicAltitude + 3) * TILESIZE3D / enlarge, (o.ClosedLocation.Y + (o.Size.Y / 4) + 1.5f) * TILESIZE3D)) * Matrix.CreateScale(1, enlarge, 1), img);
                                Draw3DverticalRectangle(rot * Matrix.CreateTranslation(new Vector3((o.ClosedLocation.X + 1.3f) * TILESIZE3D, (o.BasicAltitude + 3) * TILESIZE3D / enlarge, (o.ClosedLocation.Y + (o.Size.Y / 4) + 1.5f) * TILESIZE3D)) * Matrix.CreateScale(1, enlarge, 1), img);
                            }
                        }

                    }
                    foreach (Obstacle o in Obstacles) //render containers, ammokits, corpses, houses
                    {
                        // Ammo, Hefaistos and corpse obstacles are drawn as a half-scale box
                        // textured with their icon, raised 0.75 tile above their altitude.
                        if (o.Type == ObstacleType.Ammo || o.Type == ObstacleType.Hefaistos || o.Type == ObstacleType.Corpse) //$heavy
                        {
                            Matrix transformation = Matrix.CreateScale(0.5f) * Matrix.CreateTranslation((o.Location.X + 0.5f) * TILESIZE3D, (0.75f + o.BasicAltitude + o.ModelYAdditionalTranslation) * TILESIZE3D, (o.Location.Y + 0.5f) * TILESIZE3D);
                            effect.Texture = o.Icon;

                            effect.World = transformation;
                            effect.CurrentTechnique.Passes[0].Apply();
                            GraphicsDevice.SetVertexBuffer(omniBuffer);
                            GraphicsDevice.Indices = omniIBuffer;
                            GraphicsDevice.DrawIndexedPrimitives(Microsoft.Xna.Framework.Graphics.PrimitiveType.TriangleList, 0, 0, 24, 0, 12); //$heavy
                        }
                        if (o.Type == ObstacleType.Chest)
                        {
                            // Chests take their footprint from Size, one unit tall, centred half a
                            // tile above their base altitude.
                            Matrix transformation = Matrix.CreateScale(o.Size.X, 1.0f, o.Size.Y) * Matrix.CreateTranslation((o.Location.X + (o.Size.X / 2)) * TILESIZE3D, (o.BasicAltitude + 0.5f) * TILESIZE3D, (o.Location.Y + (o.Size.Y / 2)) * TILESIZE3D);
                            effect.Texture = o.Icon;

                            effect.World = transformation;
                            effect.CurrentTechnique.Passes[0].Apply();
                            GraphicsDevice.SetVertexBuffer(omniBuffer);
                            GraphicsDevice.Indices = omniIBuffer;
                            GraphicsDevice.DrawIndexedPrimitives(Microsoft.Xna.Framework.Graphics.PrimitiveType.TriangleList, 0, 0, 24, 0, 12); //$heavy
                        }
                        if (o.Type == ObstacleType.House)
                        {
                            // Low video settings draw every house as a five-unit-tall textured box
                            // instead of the model; the Exit is always drawn that way.
                            if ((o.Name == "Exit") || globalSettings.VideoLevel == VIDEOLEVEL_LOW)
                            {
                                Matrix transformation = Matrix.CreateScale(o.Size.X, 5.0f, o.Size.Y) * Matrix.CreateTranslation((o.Location.X + (o.Size.X / 2)) * TILESIZE3D, (o.BasicAltitude + o.ModelYAdditionalTranslation + 2.5f) * TILESIZE3D, (o.Location.Y + (o.Size.Y / 2)) * TILESIZE3D); //$heavy
                                effect.Texture = o.Icon;

                                effect.World = transformation;
                                effect.CurrentTechnique.Passes[0].Apply();
                                GraphicsDevice.SetVertexBuffer(omniBuffer);
                                GraphicsDevice.Indices = omniIBuffer;
                                GraphicsDevice.DrawIndexedPrimitives(Microsoft.Xna.Framework.Graphics.PrimitiveType.TriangleList, 0, 0, 24, 0, 12);
                            }
                            else
                            {
                                // Atan2(1, 0) is a quarter turn about Y; the model is then scaled,
                                // lowered 5 units and moved to the centre of the house footprint.
                                Matrix transformation = Matrix.CreateRotationY((float)(Math.Atan2(1, 0))) * Matrix.CreateScale(0.14f, 0.20f, 0.20f) * Matrix.CreateScale(o.Size.X, 13.0f, o.Size.Y) * Matrix.CreateTranslation(new Vector3(0f, -5f, 0f)) * Matrix.CreateTranslation((o.Location.X + (o.Size.X / 2)) * TILESIZE3D, (o.BasicAltitude + o.ModelYAdditionalTranslation + 2.5f) * TILESIZE3D, (o.Location.Y + (o.Size.Y / 2)) * TILESIZE3D); //$heavy
                                modelHouse.Draw(transformation, viewMatrix, projectionMatrix);
                            }
                        }
                    }
                }
                #region Monster reorder
                ///Order the monsters from the farthest to the nearest one
                if (executeSortMonsters)
                    for (int i = 1; i < Monsters.Count; i++)
                    {
                        // Insertion sort into descending squared distance from the player, so the
                        // farthest monster is drawn first and nearer billboards are drawn over it.
                        // Squared lengths give the same order as true distances without square
                        // roots, and equal distances are not swapped.
                        int j = i;
                        while (j > 0 && (Monsters[j].Location - Player.Location).LengthSquared() > (Monsters[j - 1].Location - Player.Location).LengthSquared())
                        {
                            Monster tmp = Monsters[j], tmp2 = Monsters[j - 1];
                            Monsters[j] = tmp2;
                            Monsters[j - 1] = tmp;
                            j--;
                        }
                    }
                #endregion

                Matrix transformation2;
                if (executeDrawMonsters)
                    foreach (Monster m in Monsters)
                    {
                        // The first translation centres the billboard on its X axis before
                        // scaling. The rotation turns it by a quarter turn minus the angle of the
                        // reversed heading, and the result is placed 0.7 tile above the monster's
                        // base altitude.
                        transformation2 = Matrix.CreateTranslation(new Vector3(-0.5f * TILESIZE3D, 0f, 0f)) * Matrix.CreateScale(m.XSize, m.YSize, 1) * Matrix.CreateRotationY((float)(Math.Atan2(1, 0) - Math.Atan2(-m.Heading.Y, -m.Heading.X))) * Matrix.CreateTranslation(new Vector3(m.Location.X * TILESIZE3D, (0.7f + m.BasicAltitude) * TILESIZE3D, m.Location.Y * TILESIZE3D));
                        Draw3DverticalRectangle(transformation2, m.Texture);
                    }

                #region Projectiles
                if (executeDrawProjectiles)
                {
                    // Every projectile uses the same box buffers, so they are bound once before
                    // the loop.
                    GraphicsDevice.SetVertexBuffer(omniBuffer);
                    GraphicsDevice.Indices = omniIBuffer;
                    foreach (Projectile p in Projectiles) //special treatment, transparent
                    {
                        // Skips projectiles closer than the square root of 0.125, about 0.35 tile,
                        // to the player.
                        if ((p.Location - Player.Location).LengthSquared() < 0.125f) continue;
                        // Enemy projectiles are drawn four times larger than the player's and with
                        // their own texture.
                        effect.World = Matrix.CreateScale(p.Enemy ? 0.04f : 0.01f) * Matrix.CreateTranslation(p.Location.X * TILESIZE3D, p.Y * TILESIZE3D, p.Location.Y * TILESIZE3D);
                        effect.Texture = p.Enemy ? imgProjectileBlue : textureProjectile;
                        effect.CurrentTechnique.Passes[0].Apply();
                        GraphicsDevice.DrawIndexedPrimitives(Microsoft.Xna.Framework.Graphics.PrimitiveType.TriangleList, 0, 0, 24, 0, 12);
                    }
                }
                #endregion

                //return back to be able to draw the interface
                ResetProjection();
            }
        }
        /// <summary>
        /// Draws the rectRealWorld region of the minimap texture into rectMap, so texture pixels
        /// are treated as world units. Markers use strict bounds checks, so anything lying exactly
        /// on the region's edge is not drawn.
        /// </summary>
        public void DrawMinimap(Rectangle rectMap, Rectangle rectRealWorld, MiniMapMode mode)
        {
            // Map pixels per world unit, e.g. a 200-pixel map of a 100-unit region gives 2.
            float scale = (float)rectMap.Width / rectRealWorld.Width;
            spriteBatch.Draw(CurrentEnvironment.Minimap, rectMap, rectRealWorld, Color.White);
            foreach (Obstacle o in Obstacles)
            {
                if (o.Type == ObstacleType.Corpse && o.Location.X > rectRealWorld.X && o.Location.Y > rectRealWorld.Y && o.Location.X < rectRealWorld.X + rectRealWorld.Width && o.Location.Y < rectRealWorld.Y + rectRealWorld.Height)
                {
                    int x = (int)o.Location.X - rectRealWorld.X, y = (int)o.Location.Y - rectRealWorld.Y;
                    // Maps in integer arithmetic, e.g. x = 30 on a 200-pixel map of 100 units
                    // gives 60; the -2 offset centres the 5 by 5 marker on that point.
                    FillRectangle(new Rectangle(rectMap.X + x * rectMap.Width / rectRealWorld.Width - 2, rectMap.Y + y * rectMap.Height / rectRealWorld.Height - 2, 5, 5), Color.Yellow);
                }
                if (o.Type == ObstacleType.House && o.Location.X > rectRealWorld.X && o.Location.Y > rectRealWorld.Y && o.Location.X < rectRealWorld.X + rectRealWorld.Width && o.Location.Y < rectRealWorld.Y + rectRealWorld.Height)
                {
                    int x = (int)o.Location.X - rectRealWorld.X, y = (int)o.Location.Y - rectRealWorld.Y;
                    // Houses are drawn from their top-left corner and sized by their footprint
                    // times scale, not centred like the other markers.
                    FillRectangle(new Rectangle(rectMap.X + x * rectMap.Width / rectRealWorld.Width, rectMap.Y + y * rectMap.Height / rectRealWorld.Height, (int)(o.Size.X * scale), (int)(o.Size.Y * scale)), Color.Black);
                }
            }
            foreach (Monster m in Monsters)
                if (m.Location.X > rectRealWorld.X && m.Location.Y > rectRealWorld.Y && m.Location.X < rectRealWorld.X + rectRealWorld.Width && m.Location.Y < rectRealWorld.Y + rectRealWorld.Height)
                {
                    int x = (int)m.Location.X - rectRealWorld.X, y = (int)m.Location.Y - rectRealWorld.Y;
                    FillRectangle(new Rectangle(rectMap.X + x * rectMap.Width / rectRealWorld.Width - 2, rectMap.Y + y * rectMap.Height / rectRealWorld.Height - 2, 5, 5), Color.Red);
                }
            // The player arrow is drawn at the map's centre, turned to the player's heading,
            // pivoting three quarters of the way along its width and drawn at one fifth of its
            // size.
            spriteBatch.Draw(imgDialogueArrow, new Vector2(rectMap.X + rectMap.Width / 2, rectMap.Y + rectMap.Height / 2), null, Color.White, (float)Math.Atan2(Player.Heading.Y, Player.Heading.X), new Vector2(imgDialogueArrow.Width * 3 / 4, imgDialogueArrow.Height / 2), 0.2f, SpriteEffects.None, 0f);
            // The border is drawn last so it lies over any marker at the edge.
            DrawRectangle(rectMap, Color.Black, 2);
        }


        public uint ColorToUInt(Color color)
        {
            // Packs the color as alpha, red, green, blue from the high byte down, e.g. A 255, R
            // 16, G 32, B 48 gives 0xFF102030.
            return ((uint)color.A << 24) | ((uint)color.R << 16) | ((uint)color.G << 8) | (uint)color.B;
        }

        override protected void UnloadContent()
        {
        }
    }
}
