/*
 * Renders one frame. On the level screen it draws the 3D scene, then opens one sprite batch and
 * layers 2D elements over it: an optional top-down tile map, the crosshair, a low-health tint,
 * interaction and enemy panels, the player menu, the trading window, popups, subtitles, the HUD
 * and a tutorial banner. Other screens draw their own screen content and popups instead. Both
 * paths finish with the options overlay and a single End call. Draw also clears hover and
 * selection fields at its start and advances several fade values frame by frame. Two helpers build
 * a transform for a rotating 3D model and draw a textured box with the shared effect.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace BrothersForeverNS
{
    public partial class BrothersForever : Game
    {

        protected override void Draw(GameTime gameTime)
        {
            // Counts frames drawn. It is only incremented here, never reset in this method.
            FPS++;
            GraphicsDevice.Clear(Color.Black);
            // Recomputed every frame from the preferred back buffer size. The halves use integer
            // division, so a 1280x720 buffer gives (640, 360). In 2D mode the player sprite is
            // drawn at this point.
            CenterScreen = new Vector2(graphics.PreferredBackBufferWidth / 2, graphics.PreferredBackBufferHeight / 2);
            float ElapsedTime = (float)gameTime.ElapsedGameTime.TotalSeconds;
            // Hover and selection results are cleared before anything is drawn, so values from the
            // previous frame never carry over.
            MouseOverButton = MenuButtons.None;
            selectedInventory = null;
            selectedItemNum = null;
            selectedSkill = Skill.None;
            if (CurrentScreen == Screen.Level)
            {
                // The 3D scene is drawn before the sprite batch begins, so every 2D element below
                // appears on top of it.
                DrawD3D();
                spriteBatch.Begin();
                // D2 draws an opaque top-down map. DallD draws the same map at alpha 100, so it is
                // translucent over the 3D view.
                if (DrawMode == DrawMode.D2 || DrawMode == DrawMode.DallD)
                {
                    int alpha = 255;
                    if (DrawMode == DrawMode.DallD) alpha = 100;
                    // This is the number of whole tiles that fit across and down the screen. The
                    // visible window adds a one-tile margin on each side and is clamped to the
                    // map. For example, with 40 tiles across and the player at X 10.5: firstX = 10
                    // - 20 - 1 = -11, clamped to 0, and lastX = min(0 + 42, Map.Width).
                    int zoomX = SCREENWIDTH / TILESIZE;
                    int zoomY = SCREENHEIGHT / TILESIZE;
                    int firstX = Math.Max((int)Player.Location.X - zoomX / 2 - 1, 0);
                    int firstY = Math.Max((int)Player.Location.Y - zoomY / 2 - 1, 0);
                    int lastX = Math.Min(firstX + zoomX + 2, Map.Width);
                    int lastY = Math.Min(firstY + zoomY + 2, Map.Height);
                    for (int x = firstX; x < lastX; x++)
                    {
                        for (int y = firstY; y < lastY; y++)
                        {
                            // Every world position is converted to the screen as coordinate *
                            // TILESIZE + half screen - player position * TILESIZE, which places
                            // the player's exact location at the screen centre. The tile's Z value
                            // is then printed on top of its texture.
                            spriteBatch.Draw(imgTerrainTexture, new Rectangle((int)(x * TILESIZE + SCREENWIDTH / 2 - Player.Location.X * TILESIZE), (int)(y * TILESIZE + SCREENHEIGHT / 2 - Player.Location.Y * TILESIZE), TILESIZE, TILESIZE), Rectangle2DFromTextureID(Map.Policka[x, y].TextureID), Color.FromNonPremultiplied(255, 255, 255, alpha));
                            DrawStringSimplified(Map.Policka[x, y].Z.ToString(), new Rectangle((int)(x * TILESIZE + SCREENWIDTH / 2 - Player.Location.X * TILESIZE), (int)(y * TILESIZE + SCREENHEIGHT / 2 - Player.Location.Y * TILESIZE), TILESIZE, TILESIZE), Color.FromNonPremultiplied(0, 0, 0, alpha), fontMedium, TextAlignment.Middle);
                        }
                    }
                    foreach (Obstacle O in Obstacles)
                    {
                        // Obstacles are placed by their top-left Location and sized in tiles by
                        // Size. Doors always use textureDoor instead of their own icon. Corpses
                        // are drawn at half the current alpha.
                        spriteBatch.Draw(O.Type == ObstacleType.Door ? textureDoor : O.Icon, new Rectangle((int)(O.Location.X * TILESIZE + SCREENWIDTH / 2 - Player.Location.X * TILESIZE), (int)(O.Location.Y * TILESIZE + SCREENHEIGHT / 2 - Player.Location.Y * TILESIZE), (int)(O.Size.X * TILESIZE), (int)(O.Size.Y * TILESIZE)), Color.FromNonPremultiplied(255, 255, 255, O.Type == ObstacleType.Corpse ? (int)(alpha * 0.5f) : alpha));
                    }
                    foreach (Monster M in Monsters)
                    {
                        // Unlike obstacles, monsters are shifted back by half a tile, so their
                        // Location marks the sprite's centre.
                        spriteBatch.Draw(M.Texture, new Rectangle((int)(M.Location.X * TILESIZE + SCREENWIDTH / 2 - Player.Location.X * TILESIZE - TILESIZE / 2), (int)(M.Location.Y * TILESIZE + SCREENHEIGHT / 2 - Player.Location.Y * TILESIZE - TILESIZE / 2), TILESIZE, TILESIZE), Color.FromNonPremultiplied(255, 255, 255, alpha));
                        // A grey bar 7 pixels tall sits just above the monster. It is overdrawn by
                        // a fill whose width is TILESIZE scaled by HP/MaxHP, red when the monster
                        // is alert and yellow otherwise.
                        FillRectangle(new Rectangle((int)(M.Location.X * TILESIZE + SCREENWIDTH / 2 - Player.Location.X * TILESIZE - TILESIZE / 2), (int)(M.Location.Y * TILESIZE + SCREENHEIGHT / 2 - Player.Location.Y * TILESIZE - TILESIZE / 2) - 7, TILESIZE, 7), Color.Gray);
                        FillRectangle(new Rectangle((int)(M.Location.X * TILESIZE + SCREENWIDTH / 2 - Player.Location.X * TILESIZE - TILESIZE / 2), (int)(M.Location.Y * TILESIZE + SCREENHEIGHT / 2 - Player.Location.Y * TILESIZE - TILESIZE / 2) - 7, (int)(TILESIZE * M.HP / M.MaxHP), 7), M.Alert ? Color.Red : Color.Yellow);
                    }
                    foreach (Projectile P in Projectiles)
                    {
                        // Each projectile is a 4x4 square centred on its location, blue for enemy
                        // shots and red for the others.
                        FillRectangle(new Rectangle((int)(P.Location.X * TILESIZE + SCREENWIDTH / 2 - Player.Location.X * TILESIZE) - 2, (int)(P.Location.Y * TILESIZE + SCREENHEIGHT / 2 - Player.Location.Y * TILESIZE) - 2, 4, 4), Color.FromNonPremultiplied(P.Enemy ? 0 : 255, 0, P.Enemy ? 255 : 0, alpha));
                    }
                    // The player sprite turns to face Heading, using atan2(Y, X) in radians, and
                    // rotates about the image's own centre.
                    spriteBatch.Draw(imgPlayer2D, CenterScreen, null, Color.FromNonPremultiplied(255, 255, 255, alpha), (float)Math.Atan2(Player.Heading.Y, Player.Heading.X), new Vector2(imgPlayer2D.Width / 2, imgPlayer2D.Height / 2), 1, SpriteEffects.None, 0);
                }
                // The crosshair is a horizontal and a vertical bar crossing at the screen centre.
                // It is drawn in every draw mode.
                FillRectangle(new Rectangle(SCREENWIDTH / 2 - 5, SCREENHEIGHT / 2 - 1, 10, 2), Color.White);
                FillRectangle(new Rectangle(SCREENWIDTH / 2 - 1, SCREENHEIGHT / 2 - 5, 2, 10), Color.White);
                // Below half health a full-screen blood image fades in, at alpha 0 at exactly half
                // HP and 255 at zero HP. At 25 of 100 HP it sits at about half opacity.
                if (Player.HP < Player.MaxHP / 2f)
                {
                    var dest = new Rectangle(0, 0, SCREENWIDTH, SCREENHEIGHT);
                    spriteBatch.Draw(imgBloodScreen, dest, Color.FromNonPremultiplied(255, 255, 255, (int)(255 - 255 * Player.HP * 2 / Player.MaxHP)));
                }
                // Debug readouts appear only while F1 is held down in the current keyboard state.
                if (newKs.IsKeyDown(Keys.F1)) spriteBatch.DrawString(fontDebug, "[DEBUG] " + FPSUPSString + Environment.NewLine
                    + "[DEBUG] Y-ROLL: " + Player.YAngle.ToString() + Environment.NewLine
                    + "[DEBUG] Location: " + Player.Location.ToString() + Environment.NewLine
                    + "[DEBUG] Heading: " + Player.Heading.ToString() + Environment.NewLine
                    + "[DEBUG] Vitesse: " + Player.Vitesse + Environment.NewLine
                    + "[DEBUG] Tile: " + (int)Player.Location.X + ":" + (int)Player.Location.Y
                    + "[DEBUG] Direction: " + effect.DirectionalLight0.Direction, new Vector2(5, 5), Color.White);
                // A text box fills the middle half of the screen, with the caption at the top and
                // the body text 40 pixels lower.
                if (TextIsDisplayed)
                {
                    FillRectangle(new Rectangle(SCREENWIDTH / 4, SCREENHEIGHT / 4, SCREENWIDTH / 2, SCREENHEIGHT / 2), Color.WhiteSmoke);
                    spriteBatch.DrawString(fontMedium, TextCaptionDisplayed, new Vector2(SCREENWIDTH / 4 + 4, SCREENHEIGHT / 4 + 4), Color.Black);
                    DrawStringSimplified(TextTextDisplayed + Environment.NewLine + Environment.NewLine + "[Stiskněte MEZERNÍK pro návrat do hry.]", new Rectangle(SCREENWIDTH / 4 + 4, SCREENHEIGHT / 4 + 40, SCREENWIDTH / 2 - 8, SCREENHEIGHT / 2), Color.Black);
                }
                // Inside one batch, later draws cover earlier ones. High overheads are therefore
                // drawn under the interaction panel, menus and popups, while DrawOverheads further
                // down is drawn over them.
                DrawHighOverheads(ElapsedTime);
                // When an obstacle is in front of the player, a translucent panel (alpha 190)
                // shows its icon and name, plus an action hint chosen by obstacle type.
                if (InFrontOf != null)
                {
                    spriteBatch.Draw(imgUnderInterface, new Rectangle(SCREENWIDTH / 2 - imgUnderInterface.Width / 2, SCREENHEIGHT - imgUnderInterface.Height * 2, imgUnderInterface.Width, imgUnderInterface.Height), Color.FromNonPremultiplied(255, 255, 255, 190));
                    spriteBatch.Draw(InFrontOf.Icon, new Rectangle(SCREENWIDTH / 2 - imgUnderInterface.Width / 2 + 60, SCREENHEIGHT - imgUnderInterface.Height * 2 + 15, 60, 60), Color.White);
                    string NewText = InFrontOf.Name;
                    spriteBatch.DrawString(fontMediumBold, NewText, new Vector2(SCREENWIDTH / 2 - imgUnderInterface.Width / 2 + 130, SCREENHEIGHT - imgUnderInterface.Height * 2 + 12), Color.Black);
                    NewText = "";
                    switch (InFrontOf.Type)
                    {
                        // A locked door shows its own explanation text. Otherwise the hint depends
                        // on whether the door is open.
                        case ObstacleType.Door: NewText = InFrontOf.Locked ? InFrontOf.LockedExplanation : (InFrontOf.Open ? ii("[SPACE] Close", "[MEZERNÍK] Zavřít") : ii("[SPACE] Open", "[MEZERNÍK] Otevřít")); break;
                        case ObstacleType.House:
                            // The house options are tested in order, and the first flag that is
                            // set wins. A house with none of the three flags reads as locked.
                            if (InFrontOf.SpaceOffersDialogue)
                            {
                                NewText = ii("[SPACE] Talk with inhabitants", "[MEZERNÍK] Promluvit s obyvateli");
                            }
                            else if (InFrontOf.SpaceOffersTrade)
                            {
                                NewText = ii("[SPACE] Buy/sell items", "[MEZERNÍK] Koupit/prodat předměty");
                            }
                            else if (InFrontOf.SpaceOffersDungeon)
                            {
                                // The dungeon's display name is looked up in Environs, using the
                                // key that Environ.FromString derives from the entrance name.
                                NewText = ii("[SPACE] Enter ", "[MEZERNÍK] Navšítivit ") + Environs[Environ.FromString(InFrontOf.EnvironmentDungeonEntranceName)].DisplayName;
                            }
                            else
                            {
                                NewText = ii("Locked", "Zamčeno");
                            }
                            break;
                        case ObstacleType.Chest:
                            // A locked chest with a riddle offers Unlock, and a locked chest
                            // without one offers Open. An unlocked chest is always reported as
                            // empty.
                            if (InFrontOf.Locked)
                            {
                                if (InFrontOf.ChestRiddle != null) NewText = ii("[SPACE] Unlock", "[MEZERNÍK] Odemknout");
                                else NewText = ii("[SPACE] Open", "[MEZERNÍK] Otevřít");
                            }
                            else
                            {
                                NewText = ii("This chest is empty.", "Tato truhla je prázdná."); break;
                            }
                            break;
                        case ObstacleType.Corpse:
                            NewText = ii("[SPACE] Loot the body", "[MEZERNÍK] Prohledat mrtvolu"); break;
                        // CenterObstacle, and any type without a case, leaves NewText empty, so an
                        // empty hint line is drawn.
                        case ObstacleType.CenterObstacle: break;
                    }
                    spriteBatch.DrawString(fontMedium, NewText, new Vector2(SCREENWIDTH / 2 - imgUnderInterface.Width / 2 + 130, SCREENHEIGHT - imgUnderInterface.Height * 2 + 50), Color.Black);
                }
                // The creature in front gets a 300x40 health bar at the top centre, filled in
                // proportion to HP/MaxHP, with its name centred over it.
                if (InFrontOfCreature != null)
                {
                    Rectangle HPbarRect = new Rectangle(SCREENWIDTH / 2 - 150, 30, 300, 40);
                    spriteBatch.Draw(imgBarEmpty, HPbarRect, Color.White);
                    spriteBatch.Draw(imgBarRed, new Rectangle(HPbarRect.X, HPbarRect.Y, (int)(HPbarRect.Width * InFrontOfCreature.HP / InFrontOfCreature.MaxHP), HPbarRect.Height), Color.White);
                    DrawStringSimplified(InFrontOfCreature.DisplayName, HPbarRect, Color.White, fontMediumBold, TextAlignment.Middle);
                }
                // The menu stays visible until its fade value reaches exactly zero.
                if (PlayerMenuAlfa > 0)
                {
                    DrawPlayerMenu();
                }
                if (PlayerMenuAlfaAscending)
                {
                    // The fade runs at 5 units per second, so a full fade-in or fade-out takes
                    // about 0.2 s regardless of frame rate. Each direction flag clears itself once
                    // the value is clamped to its bound.
                    PlayerMenuAlfa += 5f * ElapsedTime;
                    if (PlayerMenuAlfa >= 1)
                    {
                        PlayerMenuAlfa = 1;
                        PlayerMenuAlfaAscending = false;
                    }
                }
                if (PlayerMenuAlfaDescending)
                {
                    PlayerMenuAlfa -= 5f * ElapsedTime;
                    if (PlayerMenuAlfa <= 0)
                    {
                        PlayerMenuAlfa = 0;
                        PlayerMenuAlfaDescending = false;
                    }
                }
                // Trading darkens the whole screen at alpha 200 and lays out two columns: the
                // player's inventory on the left and the seller's on the right. Both columns share
                // the same detail area along the bottom.
                if (TradingWindowOpen)
                {
                    selectedItemNum = null;
                    selectedInventory = null;
                    FillRectangle(new Rectangle(0, 0, SCREENWIDTH, SCREENHEIGHT), Color.FromNonPremultiplied(0, 0, 0, 200));
                    // This is the width of each column, from the screen minus 250 and 40 pixels of
                    // margins. For example, at 1280 wide it gives (1280 - 290) / 2 = 495.
                    int HalfSmallOfTotalLength = (SCREENWIDTH - 250 - 40) / 2;
                    DrawStringSimplified("You sell:", new Rectangle(10, 0, HalfSmallOfTotalLength, 90), Color.White, fontMediumBold, TextAlignment.Middle);
                    DrawStringSimplified("Merchant sells:", new Rectangle(30 + HalfSmallOfTotalLength, 0, HalfSmallOfTotalLength, 90), Color.White, fontMediumBold, TextAlignment.Middle);
                    spriteBatch.DrawString(fontMedium, "Your gold: " + Player.Inventory.Gold, new Vector2(13, 105), Color.White);
                    DrawInventory(new Rectangle(10, 140, HalfSmallOfTotalLength, SCREENHEIGHT - 300 - 40), new Rectangle(10, SCREENHEIGHT - 290, SCREENWIDTH - 250 - 20, 280), Player.Inventory, false, true, 255);
                    DrawInventory(new Rectangle(30 + HalfSmallOfTotalLength, 100, HalfSmallOfTotalLength, SCREENHEIGHT - 300), new Rectangle(10, SCREENHEIGHT - 290, SCREENWIDTH - 250 - 20, 280), SellerInventory, true, false, 255);
                    DrawButton(MenuButtons.ReturnToGame, "[TAB] Return", new Rectangle(SCREENWIDTH - 250 - 300, SCREENHEIGHT - 100, 280, 80), 255, false, false, -1f, -1, -1, null, InterfaceControlStyle.Old);
                }
                // Popups are drawn in stack order, so later entries cover earlier ones.
                for (int i = 0; i < PopupStack.Count; i++)
                {
                    DrawPopup(PopupStack[i]);
                }
                DrawOverheads(ElapsedTime);
                // Subtitles are hidden while any popup is open.
                if (CurrentSubtitle != "" && PopupStack.Count == 0)
                {
                    Rectangle MeasuredSizeOfSubtitles;
                    // This call is placed at x = SCREENWIDTH, right of the visible area, and is
                    // used only to obtain the wrapped text height. That height then sizes and
                    // positions the backdrop and the visible text, which rise from 266 pixels
                    // above the bottom edge.
                    DrawString(spriteBatch, fontMedium, CurrentSubtitle, new Rectangle(SCREENWIDTH, 0, SCREENWIDTH - RIGHTBARSIZE - 20, SCREENHEIGHT), Color.Black, TextAlignment.TopLeft, true, new Vector2(0f, 0f), out MeasuredSizeOfSubtitles);
                    FillRectangle(new Rectangle(7, SCREENHEIGHT - 256 - MeasuredSizeOfSubtitles.Height - 3 - 10, (SCREENWIDTH - RIGHTBARSIZE - 20) + 6, MeasuredSizeOfSubtitles.Height + 6), Color.FromNonPremultiplied(Color.WhiteSmoke.R, Color.WhiteSmoke.G, Color.WhiteSmoke.B, 200));
                    DrawStringSimplified(CurrentSubtitle, new Rectangle(10, SCREENHEIGHT - 256 - 10 - MeasuredSizeOfSubtitles.Height, SCREENWIDTH - RIGHTBARSIZE - 20, MeasuredSizeOfSubtitles.Height), Color.Black, fontMedium);
                }
                if (executeDrawHUD)
                {
                    spriteBatch.Draw(imgSidebar, new Rectangle(SCREENWIDTH - RIGHTBARSIZE, 40, RIGHTBARSIZE, SCREENHEIGHT - 40), Color.White);
                    spriteBatch.Draw(imgButtonUnclicked, new Rectangle(SCREENWIDTH - 300, 0, 300, 40), Color.White);
                    spriteBatch.DrawString(fontMedium, ii("[F2] Submit feedback", "[F2] Poslat zpětnou vazbu"), new Vector2(SCREENWIDTH - 300 + 20, 7), Color.Black);
                    // The minimap is drawn only at the high video level. It covers a 40x40 tile
                    // window indoors and 100x100 outdoors, centred on the player's tile.
                    if (globalSettings.VideoLevel == VIDEOLEVEL_HIGH)
                    {
                        if (CurrentEnvironment.Indoors)
                        {
                            DrawMinimap(new Rectangle(SCREENWIDTH - RIGHTBARSIZE + 10, 50, RIGHTBARSIZE - 20, RIGHTBARSIZE - 20), new Rectangle((int)Player.Location.X - 20, (int)Player.Location.Y - 20, 40, 40), MiniMapMode.Textural);
                        }
                        else
                        {
                            DrawMinimap(new Rectangle(SCREENWIDTH - RIGHTBARSIZE + 10, 50, RIGHTBARSIZE - 20, RIGHTBARSIZE - 20), new Rectangle((int)Player.Location.X - 50, (int)Player.Location.Y - 50, 100, 100), MiniMapMode.Textural);
                        }
                    }
                    Rectangle XPbar = new Rectangle(SCREENWIDTH - RIGHTBARSIZE + 5 + 2, 300, RIGHTBARSIZE - 12, 50);
                    spriteBatch.Draw(imgBarEmpty, XPbar, Color.White);
                    // Once XP reaches NewLevelXP, the full bar flickers and invites a level-up.
                    // Below that, the fill width is capped by Math.Min at the bar's own width.
                    if (Player.XP >= Player.NewLevelXP)
                    {
                        spriteBatch.Draw(imgBarSuperblue, XPbar, Color.FromNonPremultiplied(255, 255, 255, flickeringAlfa));
                    }
                    else
                    {
                        spriteBatch.Draw(imgBarBlue, new Rectangle(XPbar.X, XPbar.Y, Math.Min(XPbar.Width, (int)(XPbar.Width * Player.XP / Player.NewLevelXP)), XPbar.Height), Color.White);
                    }
                    string barText = Player.XP >= Player.NewLevelXP ? ii("[TAB] Level Up", "[TAB] Úroveň +1") : ii("Level ", "Úroveň ") + Player.Level;
                    DrawStringSimplified(barText, XPbar, Player.XP >= Player.NewLevelXP ? Color.White : Color.Black, Player.XP >= Player.NewLevelXP ? fontSmall : fontMedium, TextAlignment.Middle);
                    DrawStringSimplified(techDemoText, new Rectangle(SCREENWIDTH - RIGHTBARSIZE + 5, 360, RIGHTBARSIZE - 10, 500), Color.Black, fontDebug);
                    spriteBatch.Draw(Texture2DFromTexture2DID(Player.EquippedWeapon.Icon), new Rectangle(SCREENWIDTH - RIGHTBARSIZE + 7, SCREENHEIGHT - imgAmmoBar.Height - 25, 25, 25), Color.White);
                    spriteBatch.DrawString(fontSmall, Player.EquippedWeapon.DisplayName, new Vector2(SCREENWIDTH - RIGHTBARSIZE + 35, SCREENHEIGHT - imgAmmoBar.Height - 24), Color.Black);
                    Rectangle HPrect = new Rectangle(SCREENWIDTH / 2 - 150, SCREENHEIGHT - 25, 300, 20);
                    // HP counts as regenerating when it is below max and the last damage is more
                    // than REGENERATION_DELAY seconds old. The HP bar then flickers with
                    // flickeringAlfa.
                    bool Regenerating = Player.HP < Player.MaxHP && LastPlayerDamageOn.AddSeconds(REGENERATION_DELAY) < DateTime.Now;
                    Color HPcolour = Color.White;
                    if (Regenerating)
                    {
                        HPcolour = Color.FromNonPremultiplied(255, 255, 255, flickeringAlfa);
                    }
                    spriteBatch.Draw(imgBarEmpty, HPrect, Color.White);
                    // The fill is green above CriticalHPlevel and red at or below it. In both
                    // cases the width is scaled by HP/MaxHP.
                    if (Player.HP > Player.CriticalHPlevel)
                        spriteBatch.Draw(imgBarGreen, new Rectangle(HPrect.X, HPrect.Y, (int)(HPrect.Width * Player.HP / Player.MaxHP), HPrect.Height), HPcolour);
                    else
                        spriteBatch.Draw(imgBarRed, new Rectangle(HPrect.X, HPrect.Y, (int)(HPrect.Width * Player.HP / Player.MaxHP), HPrect.Height), HPcolour);
                    // Full HP is printed as is, and anything lower with two decimals.
                    barText = (Player.HP == Player.MaxHP ? Player.HP.ToString() : Player.HP.ToString("F2")) + " HP" + (Regenerating ? ii(" (regenerating)", " (regeneruji)") : "");
                    DrawStringSimplified(barText, HPrect, Color.Black, fontDebug, TextAlignment.Middle);
                    spriteBatch.Draw(imgAmmoBar, new Rectangle(SCREENWIDTH - imgAmmoBar.Width, SCREENHEIGHT - imgAmmoBar.Height, imgAmmoBar.Width, imgAmmoBar.Height), Color.White);
                    // The ammo count is red at zero, grey above the critical level, and yellow
                    // from 1 up to the critical level.
                    Color AmmoColour = Player.Ammo == 0 ? Color.Red : Player.Ammo > Player.CriticalAmmoLevel ? Color.Gray : Color.Yellow;
                    // Four black copies offset one pixel diagonally form an outline. The coloured
                    // copy drawn last sits on top of them.
                    spriteBatch.DrawString(fontAmmoBig, Player.Ammo.ToString(), new Vector2(SCREENWIDTH - imgAmmoBar.Width + 37 - 1, SCREENHEIGHT - imgAmmoBar.Height + 13 - 1), Color.Black);
                    spriteBatch.DrawString(fontAmmoBig, Player.Ammo.ToString(), new Vector2(SCREENWIDTH - imgAmmoBar.Width + 37 - 1, SCREENHEIGHT - imgAmmoBar.Height + 13 + 1), Color.Black);
                    spriteBatch.DrawString(fontAmmoBig, Player.Ammo.ToString(), new Vector2(SCREENWIDTH - imgAmmoBar.Width + 37 + 1, SCREENHEIGHT - imgAmmoBar.Height + 13 - 1), Color.Black);
                    spriteBatch.DrawString(fontAmmoBig, Player.Ammo.ToString(), new Vector2(SCREENWIDTH - imgAmmoBar.Width + 37 + 1, SCREENHEIGHT - imgAmmoBar.Height + 13 + 1), Color.Black);
                    spriteBatch.DrawString(fontAmmoBig, Player.Ammo.ToString(), new Vector2(SCREENWIDTH - imgAmmoBar.Width + 37, SCREENHEIGHT - imgAmmoBar.Height + 13), AmmoColour);
                }
                // BlackMigration moves by 3 per frame, not per second. It rises until it passes
                // 100 and then falls until it drops below 0.05, and its value is the grey level of
                // the tutorial banner.
                if (BlackMigrationUp)
                {
                    BlackMigration += 3;
                    if (BlackMigration > 100) BlackMigrationUp = false;
                }
                else
                {
                    BlackMigration -= 3;
                    if (BlackMigration < 0.05f) BlackMigrationUp = true;
                }
                // The tutorial banner shows until TutorialTipEndsAt passes, with white text and a
                // 2-pixel white border on a pulsing grey fill.
                if (TutorialTipEndsAt > DateTime.Now)
                {
                    int BM = (int)BlackMigration;
                    FillRectangle(new Rectangle(100, 40, SCREENWIDTH - 200, 40), Color.FromNonPremultiplied(BM, BM, BM, 255));
                    DrawRectangle(new Rectangle(100, 40, SCREENWIDTH - 200, 40), Color.White, 2);
                    DrawStringSimplified(TutorialText, new Rectangle(100, 40, SCREENWIDTH - 200, 40), Color.White, fontMedium, TextAlignment.Middle);
                }
            }
            else
            {
                // Non-level screens skip the 3D pass and draw only their screen content and
                // popups.
                spriteBatch.Begin();
                DrawScreen(ElapsedTime);
                for (int i = 0; i < PopupStack.Count; i++)
                {
                    DrawPopup(PopupStack[i]);
                }
            }
            // The options overlay is drawn last on any screen, so it covers everything else in the
            // batch.
            if (IsOptionsDisplayed)
            {
                DrawOptions(ElapsedTime);
            }
            // This single End closes whichever Begin ran above, so every 2D draw must happen
            // before it.
            spriteBatch.End();
            base.Draw(gameTime);
        }
        /// <summary>
        /// The model is shifted by -1 on X and Z, scaled on X and Z only, and spun about Y by
        /// rotationspeed * debugrotation. It is then moved to tile (x, y)'s centre at height
        /// TILESIZE3D * (0.9 + overy). For example, x = 3 gives a world X of TILESIZE3D * 3.5. XNA
        /// multiplies row vectors, so these steps apply left to right.
        /// </summary>
        Matrix CreateSacredCircleMatrix(int x, int y, float scale, float rotationspeed, float overy)
        {
            Matrix transformation = Matrix.CreateTranslation(new Vector3(-1f, 0, -1f))
            * Matrix.CreateScale(scale, 1f, scale)
            * Matrix.CreateRotationY(rotationspeed * debugrotation)
            * Matrix.CreateTranslation(new Vector3((float)(TILESIZE3D * (x + .5)), (float)(TILESIZE3D * (0.9 + overy)), (float)(TILESIZE3D * (y + .5))));
            return transformation;
        }
        /// <summary>
        /// The transform and texture are set on the shared effect and its first pass is applied
        /// before drawing. The buffers must hold at least 24 vertices and 36 indices, which is 12
        /// triangles, or six faces of four corners each. The settings stay on the effect for
        /// whatever draws next.
        /// </summary>
        void DrawBox(Matrix transformation, VertexBuffer vertexBuffer, IndexBuffer indexBuffer, Texture2D texture)
        {
            effect.World = transformation;
            effect.Texture = texture;
            effect.CurrentTechnique.Passes[0].Apply();
            GraphicsDevice.SetVertexBuffer(vertexBuffer);
            GraphicsDevice.Indices = indexBuffer;
            GraphicsDevice.DrawIndexedPrimitives(PrimitiveType.TriangleList, 0, 0, 24, 0, 12);
        }
        
    }
}
