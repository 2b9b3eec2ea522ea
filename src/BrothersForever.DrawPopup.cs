/*
 * Draws the current popup window each frame over a dimmed screen, choosing the layout from the
 * popup's type: confirmation, riddle, trade, in-game menu, feedback, options, save/load, player
 * menu and dialogue. The popup's fade value scales the alpha of nearly every color, and every
 * layout centers an 840-pixel-wide box in the visible area. Controls are drawn through DrawButton
 * with a MenuButtons id and the popup. Lists and details come from DrawInventory and the text
 * helpers. Some branches also write per-frame selection state while drawing: the popup's
 * SlotSelected, selectedSkill, selectedInventory and selectedItemNum. Each visible text goes
 * through ii with an English and a Czech version.
 */
#region Using Statements
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using System.Xml.Linq;
#endregion

namespace BrothersForeverNS
{
    public partial class BrothersForever : Microsoft.Xna.Framework.Game
    {
        // Interface (drawing)
        public void DrawPopup(Popup p)
        {
            // On the level screen the right sidebar (RIGHTBARSIZE) is left out, so every popup
            // below centers over the play area rather than the whole screen. On all other screens
            // the full SCREENWIDTH x SCREENHEIGHT is used.
            Rectangle windowSize = CurrentScreen != Screen.Level ?
                new Rectangle(0, 0, SCREENWIDTH, SCREENHEIGHT) :
                new Rectangle(0, 0, SCREENWIDTH - RIGHTBARSIZE, SCREENHEIGHT); // zjisteni aktualni velikosti okna

            // p.Alfa scales the popup's colors, so fading the popup fades all of it; Alfa 0.5
            // gives (int)127.5 = 127 because the cast truncates, and Alfa from 0 to 1 maps to 0 to
            // 255.
            int alfaDialogs = (int)(255 * p.Alfa);
            Color colorWhite = Color.FromNonPremultiplied(255, 255, 255, alfaDialogs); // barva pozadi (bila)
            Color colorBlack = Color.FromNonPremultiplied(0, 0, 0, alfaDialogs); // barva textu (cerna)

            // The backdrop uses 140 instead of 255, so even a fully shown popup leaves the game
            // faintly visible through the dark veil.
            FillRectangle(windowSize, Color.FromNonPremultiplied(0, 0, 0, (int)(140 * p.Alfa))); // vyplnit okno cernou barvou pomocí RGB+A!!!

            // Each type is tested with its own if rather than else-if; since p.Type holds one
            // value, at most one branch draws. The confirm box is 840x280, centered by subtracting
            // half its size: in a 1024x768 window it starts at (92, 244).
            if (p.Type == PopupType.Confirm) // potvrzovaci okno
            {
                Rectangle r = new Rectangle(windowSize.Width / 2 - 420, windowSize.Height / 2 - 140, 840, 280);
                spriteBatch.Draw(imgDialogBackConfirmAlert, r, colorWhite);

                // The picture fills a 200x200 square at the lower left, below the 50-pixel title
                // strip, while the two buttons stack on the right; p.Buttons needs at least two
                // entries, or the indexing throws.
                spriteBatch.Draw(p.Picture, new Rectangle(r.X + 10, r.Y + 70, 200, 200), colorWhite);
                DrawStringSimplified(p.Text, new Rectangle(r.X + 10, r.Y + 20, r.Width - 20, 50), colorBlack, fontMedium, TextAlignment.Top);

                DrawButton(MenuButtons.Popupbutton1, p.Buttons[0].Caption, new Rectangle(r.X + 375, r.Y + 140, 300, 40), alfaDialogs, false, false, -1, -1, -1, p, InterfaceControlStyle.BlueButton);
                DrawButton(MenuButtons.Popupbutton2, p.Buttons[1].Caption, new Rectangle(r.X + 375, r.Y + 200, 300, 40), alfaDialogs, false, false, -1, -1, -1, p, InterfaceControlStyle.BlueButton);
            }
            // The riddle box is 320 high and centered the same way; the question sits under the
            // top artwork, and a fixed hint line in the small fontDebug font follows it.
            if (p.Type == PopupType.Riddle) // zadost o heslo
            {
                Rectangle r = new Rectangle(windowSize.Width / 2 - 420, windowSize.Height / 2 - 160, 840, 320);
                spriteBatch.Draw(imgDialogBackRiddle, r, colorWhite);
                DrawStringSimplified(p.Text, new Rectangle(r.X + 10, r.Y + 90, r.Width - 20, 50), colorBlack, fontMedium, TextAlignment.Top);
                DrawStringSimplified(ii("Solving this riddle will open the chest.", "Vyřešením této hádanky otevřete truhlu."), new Rectangle(r.X + 10, r.Y + 140, r.Width - 20, 30), colorBlack, fontDebug, TextAlignment.Top);

                // The four answers form a 2x2 grid, with columns at r.X+60 and r.X+480 and rows 60
                // pixels apart, so p.Buttons needs at least four entries.
                DrawButton(MenuButtons.Popupbutton1, p.Buttons[0].Caption, new Rectangle(r.X + 60, r.Y + 170, 300, 40), alfaDialogs, false, false, -1, -1, -1, p, InterfaceControlStyle.BlueButton);
                DrawButton(MenuButtons.Popupbutton2, p.Buttons[1].Caption, new Rectangle(r.X + 480, r.Y + 170, 300, 40), alfaDialogs, false, false, -1, -1, -1, p, InterfaceControlStyle.BlueButton);
                DrawButton(MenuButtons.Popupbutton3, p.Buttons[2].Caption, new Rectangle(r.X + 60, r.Y + 230, 300, 40), alfaDialogs, false, false, -1, -1, -1, p, InterfaceControlStyle.BlueButton);
                DrawButton(MenuButtons.Popupbutton4, p.Buttons[3].Caption, new Rectangle(r.X + 480, r.Y + 230, 300, 40), alfaDialogs, false, false, -1, -1, -1, p, InterfaceControlStyle.BlueButton);
            }
            if (p.Type == PopupType.Trade) // obchodovani s obchodnikem
            {
                // The 840x668 box is shared by the trade, in-game menu, feedback, options,
                // save/load, player menu and dialogue layouts, and is centered by subtracting half
                // its height, 334.
                Rectangle r = new Rectangle(windowSize.Width / 2 - 420, windowSize.Height / 2 - 334, 840, 668);
                spriteBatch.Draw(imgDialogBackBig, r, colorWhite);
                DrawStringSimplified(p.Text, new Rectangle(r.X + 10, r.Y + 20, r.Width - 20, 50), colorBlack, fontMediumBold, TextAlignment.Top);
                DrawStringSimplified(ii("Click on items to the left to sell them and on item to the right to purchase them.", "Klikněte na předměty vlevo a prodáte je, kliknutím na předměty vpravo je koupíte."), new Rectangle(r.X + 10, r.Y + 60, r.Width - 20, 30), colorBlack, fontDebug, TextAlignment.Top);
                // The two column headings split the inner width in half, matching the two
                // inventory lists drawn below them.
                DrawStringSimplified(ii("Merchant buys", "Obchodník vykupuje"), new Rectangle(r.X + 10, r.Y + 80, (r.Width - 20) / 2, r.Height), colorBlack, fontMedium, TextAlignment.Top);
                DrawStringSimplified(ii("Merchant sells", "Obchodník prodává"), new Rectangle(r.X + r.Width / 2 + 10, r.Y + 80, (r.Width - 20) / 2, r.Height), colorBlack, fontMedium, TextAlignment.Top);
                // The left list is the player's inventory and the right the merchant's; both get
                // the same lower rectangle at r.Y+510 as their second area, and the two boolean
                // arguments are swapped between the calls. The player's list is 370 high to leave
                // room for the gold line at r.Y+485, while the merchant's runs to 400.
                DrawInventory(new Rectangle(r.X + 10, r.Y + 110, (r.Width - 40) / 2, 370), new Rectangle(r.X + 10, r.Y + 510, r.Width - 20, 140), Player.Inventory, false, true, alfaDialogs);
                spriteBatch.DrawString(fontMedium, ii("Gold: " + Player.Gold, "Zlato: " + Player.Gold), new Vector2(r.X + 10, r.Y + 485), colorBlack);
                DrawInventory(new Rectangle(r.X + r.Width / 2 + 10, r.Y + 110, (r.Width - 40) / 2, 400), new Rectangle(r.X + 10, r.Y + 510, r.Width - 20, 140), p.MerchantInventory, true, false, alfaDialogs);
                DrawButton(MenuButtons.ReturnToGame, ii("[TAB] Return", "[TAB] Zpět"), new Rectangle(r.X + r.Width - 310, r.Y + r.Height - 50, 300, 40), alfaDialogs, false, false, -1, -1, -1, p, InterfaceControlStyle.BlueButton);
                // The checkbox's ticked state is read from globalSettings.ConfirmEveryPurchase
                // each frame, so what is drawn follows the stored setting.
                DrawButton(MenuButtons.ConfirmEveryPurchase, ii("Ask for confirmation of every purchase/sale", "Ptát se na potvrzení každého nákupu/prodeje"), new Rectangle(r.X + 10, r.Y + r.Height - 38, 400, 40), alfaDialogs, false, globalSettings.ConfirmEveryPurchase, -1, -1, -1, p, InterfaceControlStyle.BlueCheckbox);
            }
            if (p.Type == PopupType.EscMenu) // menu po stisknuti esc
            {
                Rectangle r = new Rectangle(windowSize.Width / 2 - 420, windowSize.Height / 2 - 334, 840, 668);
                spriteBatch.Draw(imgDialogBackBig, r, colorWhite);
                DrawStringSimplified(ii("In-game menu", "Menu"), new Rectangle(r.X + 10, r.Y + 20, r.Width - 20, 50), colorBlack, fontMediumBold, TextAlignment.Top);

                // TX centers the 300-wide buttons in the box: half of 840 minus half of 300, so
                // r.X + 270.
                int TX = r.X + r.Width / 2 - 150;

                // Gaps of 50 and 70 pixels group saving and loading, options, and leaving the
                // game; the return button sits near the bottom of the 668-high box.
                DrawButton(MenuButtons.SaveGame, ii("Save game", "Uložit hru"), new Rectangle(TX, r.Y + 80, 300, 40), alfaDialogs, false, false, -1, -1, -1, p, InterfaceControlStyle.BlueButton);
                DrawButton(MenuButtons.LoadGame, ii("Load game", "Nahrát hru"), new Rectangle(TX, r.Y + 130, 300, 40), alfaDialogs, false, false, -1, -1, -1, p, InterfaceControlStyle.BlueButton);
                DrawButton(MenuButtons.Options, ii("Options", "Nastavení"), new Rectangle(TX, r.Y + 200, 300, 40), alfaDialogs, false, false, -1, -1, -1, p, InterfaceControlStyle.BlueButton);
                DrawButton(MenuButtons.ReturnToMenu, ii("Return to main menu", "Návrat do hlavní nabídky"), new Rectangle(TX, r.Y + 270, 300, 40), alfaDialogs, false, false, -1, -1, -1, p, InterfaceControlStyle.BlueButton);
                DrawButton(MenuButtons.ExitToWindows, ii("Return to Windows", "Návrat do Windows"), new Rectangle(TX, r.Y + 320, 300, 40), alfaDialogs, false, false, -1, -1, -1, p, InterfaceControlStyle.BlueButton);
                DrawButton(MenuButtons.ReturnToGame, ii("[ESC] Return to game", "[ESC] Zpět do hry"), new Rectangle(TX, r.Y + 610, 300, 40), alfaDialogs, false, false, -1, -1, -1, p, InterfaceControlStyle.BlueButton);
            }
            if (p.Type == PopupType.SendFeedback) // menu pro odesleni zpetne vazby
            {
                Rectangle r = new Rectangle(windowSize.Width / 2 - 420, windowSize.Height / 2 - 334, 840, 668);
                spriteBatch.Draw(imgDialogBackBig, r, colorWhite);
                DrawStringSimplified(ii("Send feedback", "Poslat zpětnou vazbu"), new Rectangle(r.X + 10, r.Y + 20, r.Width - 20, 50), colorBlack, fontMediumBold, TextAlignment.Top);
                DrawStringSimplified(ii("Please enter any thoughts you have concerning this game into the textbox below. They may be bug reports, feature requests or any other comment. If you wish to receive a reply, include your e-mail address as well. Thank you for your time.", "Prosím napište do tohoto textového okénka jakékoli informace o chybách, žádosti o nové funkce nebo jakékoli jiné komentáře. Přejete-li si dostat odpověď, napište také svoji e-mailovou adresu. Děkujeme za váš čas."), new Rectangle(r.X + 10, r.Y + 60, r.Width - 20, 200), colorBlack, fontDebug, TextAlignment.Top);

                // The white input box with a 2-pixel black frame starts at r.Y+140, inside the
                // 200-high area given to the instructions, and shows FeedbackText with a 4-pixel
                // inner margin.
                Rectangle rr = new Rectangle(r.X + 10, r.Y + 140, r.Width - 20, 340);
                FillRectangle(rr, colorWhite);
                DrawRectangle(rr, colorBlack, 2);
                Rectangle sizeOnScreen;
                // A caret '|' is appended while flickeringAlfa is in the upper half of its range:
                // with a minimum of 50 and a maximum of 250 the threshold is 100 + 50 = 150, so
                // the caret blinks as flickeringAlfa rises and falls.
                DrawString(spriteBatch, fontMedium, FeedbackText + (flickeringAlfa >= (flickeringAlfaMaximum - flickeringAlfaMinimum) / 2 + flickeringAlfaMinimum ? "|" : ""), new Rectangle(rr.X + 4, rr.Y + 4, rr.Width - 8, rr.Height - 8), colorBlack, TextAlignment.TopLeft, true, new Vector2(0, 0), out sizeOnScreen);

                DrawButton(MenuButtons.SendFeedback, ii("Send", "Odeslat"), new Rectangle(r.X + r.Width / 2 - 150, r.Y + 500, 300, 40), alfaDialogs, false, false, -1, -1, -1, p, InterfaceControlStyle.BlueButton);
                DrawButton(MenuButtons.ReturnToGame, ii("[ESC] Return to game", "[ESC] Zpět do hry"), new Rectangle(r.X + r.Width - 320, r.Y + 610, 300, 40), alfaDialogs, false, false, -1, -1, -1, p, InterfaceControlStyle.BlueButton);
            }
            if (p.Type == PopupType.Options) // nastaveni
            {
                Rectangle r = new Rectangle(windowSize.Width / 2 - 420, windowSize.Height / 2 - 334, 840, 668);
                spriteBatch.Draw(imgDialogBackBig, r, colorWhite);
                DrawStringSimplified(ii("Options", "Nastavení"), new Rectangle(r.X + 10, r.Y + 20, r.Width - 20, 50), colorBlack, fontMediumBold, TextAlignment.Top);
                // progress carries the value each control stands for: for a slider it is the
                // current setting, and for a radio button it is the value that option would
                // choose. The radio button's selected flag compares the stored setting with that
                // value.
                float progress;
                progress = globalSettings.MusicVolume;
                DrawButton(MenuButtons.MusicVolume, ii("Music volume", "Hlasitost hudby"), new Rectangle(r.X + 420, r.Y + 60, 300, 40), alfaDialogs, false, false, progress, -1, -1, p, InterfaceControlStyle.BlueSlider);
                progress = globalSettings.SFXVolume;
                DrawButton(MenuButtons.SFXVolume, ii("Sound effect volume", "Hlasitost zvukových efektů"), new Rectangle(r.X + 420, r.Y + 100, 300, 40), alfaDialogs, false, false, progress, -1, -1, p, InterfaceControlStyle.BlueSlider);
                progress = globalSettings.VoiceVolume;
                DrawButton(MenuButtons.VoiceVolume, ii("Voice volume", "Hlasitost hlasu"), new Rectangle(r.X + 420, r.Y + 140, 300, 40), alfaDialogs, false, false, progress, -1, -1, p, InterfaceControlStyle.BlueSlider);
                progress = globalSettings.Sensitivity;
                DrawButton(MenuButtons.SensitivitySlider, ii("Mouse sensitivity", "Senzitivita myši"), new Rectangle(r.X + 420, r.Y + 210, 300, 40), alfaDialogs, false, false, progress, -1, -1, p, InterfaceControlStyle.BlueSlider);
                progress = VIDEOLEVEL_HIGH;
                // The three video options share one MenuButtons id and differ only by progress;
                // (int)progress is compared with globalSettings.VideoLevel to mark the current
                // one.
                DrawButton(MenuButtons.VideoSlider, ii("Video: High quality", "Obraz: Vysoká kvalita"), new Rectangle(r.X + 420, r.Y + 250, 300, 25), alfaDialogs, false, globalSettings.VideoLevel == (int)progress, progress, -1, -1, p, InterfaceControlStyle.BlueRadioButton);
                progress = VIDEOLEVEL_NORMAL;
                DrawButton(MenuButtons.VideoSlider, ii("Video: Medium quality", "Obraz: Střední kvalita"), new Rectangle(r.X + 420, r.Y + 275, 300, 25), alfaDialogs, false, globalSettings.VideoLevel == (int)progress, progress, -1, -1, p, InterfaceControlStyle.BlueRadioButton);
                progress = VIDEOLEVEL_LOW;
                DrawButton(MenuButtons.VideoSlider, ii("Video: Low quality", "Obraz: Nízká kvalita"), new Rectangle(r.X + 420, r.Y + 300, 300, 25), alfaDialogs, false, globalSettings.VideoLevel == (int)progress, progress, -1, -1, p, InterfaceControlStyle.BlueRadioButton);
                // Fullscreen is a checkbox whose ticked state is read from
                // globalSettings.FullScreen, like the purchase confirmation box in the trade
                // layout.
                DrawButton(MenuButtons.FullscreenMode, ii("Fullscreen mode", "Na celou obrazovku"), new Rectangle(r.X + 420, r.Y + 325, 300, 40), alfaDialogs, false, globalSettings.FullScreen, -1, -1, -1, p, InterfaceControlStyle.BlueCheckbox);
                // Small-talk levels travel the same way: the enum is cast to int, stored in the
                // float, and cast back to HlaskyFrequencies for the selected check.
                progress = (int)HlaskyFrequencies.None_Level1;
                DrawButton(MenuButtons.HF2, ii("Small-talk: Little", "Málo hlášek"), new Rectangle(r.X + 420, r.Y + 375, 300, 25), alfaDialogs, false, globalSettings.HlaskyFrequency == (HlaskyFrequencies)progress, progress, -1, -1, p, InterfaceControlStyle.BlueRadioButton);
                progress = (int)HlaskyFrequencies.Some_Level2;
                DrawButton(MenuButtons.HF2, ii("Small-talk: Some", "Středně hlášek"), new Rectangle(r.X + 420, r.Y + 400, 300, 25), alfaDialogs, false, globalSettings.HlaskyFrequency == (HlaskyFrequencies)progress, progress, -1, -1, p, InterfaceControlStyle.BlueRadioButton);
                progress = (int)HlaskyFrequencies.All_Level3;
                DrawButton(MenuButtons.HF2, ii("Small-talk: Lots", "Všechny hlášky"), new Rectangle(r.X + 420, r.Y + 425, 300, 25), alfaDialogs, false, globalSettings.HlaskyFrequency == (HlaskyFrequencies)progress, progress, -1, -1, p, InterfaceControlStyle.BlueRadioButton);
                // Resolutions fill the left column in 25-pixel rows from r.Y+60, and progress
                // holds the list index. A row is marked only when both width and height match the
                // preferred window size, so no row is marked if the preference is not in the list.
                for (int i = 0; i < Resolutions.Count; i++)
                {
                    progress = i;
                    DrawButton(MenuButtons.VideoModeSlider, ii("Set resolution to ", "Nastavit rozlišení ") + Resolutions[i].Width + "x" + Resolutions[i].Height, new Rectangle(r.X + 10, r.Y + 60 + i * 25, 300, 25), alfaDialogs, false, Resolutions[i].Width == globalSettings.PreferredWindowWidth && Resolutions[i].Height == globalSettings.PreferredWindowHeight, progress, -1, -1, p, InterfaceControlStyle.BlueRadioButton);
                }
                DrawButton(MenuButtons.ReturnToGame, ii("[ESC] Return", "[ESC] Zpět"), new Rectangle(r.X + r.Width - 320, r.Y + 610, 300, 40), alfaDialogs, false, false, -1, -1, -1, p, InterfaceControlStyle.BlueButton);
            }
            if (p.Type == PopupType.SaveLoad) // zde se uklada ci nahrava
            {
                Rectangle r = new Rectangle(windowSize.Width / 2 - 420, windowSize.Height / 2 - 334, 840, 668);
                spriteBatch.Draw(imgDialogBackBig, r, colorWhite);
                // The same popup type serves saving and loading; p.IsSave picks the title here and
                // the click hint in the detail panel.
                DrawStringSimplified(p.IsSave ? ii("Save game", "Uložit hru") : ii("Load game", "Nahrát hru"), new Rectangle(r.X + 10, r.Y + 20, r.Width - 20, 50), colorBlack, fontMediumBold, TextAlignment.Top);
                int TX = r.X + 50;
                // SlotSelected is reset before the slot buttons are drawn each frame, and the
                // detail panel below uses it as an index into Savefiles, so it depends on this
                // frame's slot buttons having set it.
                p.SlotSelected = -1;
                // Exactly ten slots are drawn, so p.Savefiles needs at least ten entries; a null
                // entry means an empty slot and shows the placeholder text. Each button carries
                // its slot index i.
                for (int i = 0; i < 10; i++)
                {
                    Savefile sf = p.Savefiles[i];
                    string text = ii("[empty slot]", "[prázdná pozice]");
                    if (sf != null)
                    {
                        text = sf.Name;
                    }
                    DrawButton(MenuButtons.SaveSlot, text, new Rectangle(TX, r.Y + 100 + i * 50, 300, 40), alfaDialogs, false, false, -1, -1, i, p, InterfaceControlStyle.BlueButton);
                }
                // The detail panel appears only while the mouse is over a slot button, and reads
                // that slot through SlotSelected.
                if (MouseOverButton == MenuButtons.SaveSlot)
                {
                    Savefile sf = p.Savefiles[p.SlotSelected];
                    string text = "";
                    if (sf == null)
                    {
                        text = ii("[empty slot]", "[prázdná pozice]");
                    }
                    else
                    {
                        // The detail text joins the save's name and its CurrentEnvironment,
                        // separated by blank lines, before the click hint is appended.
                        text = sf.Name + Environment.NewLine + Environment.NewLine + ii("Location: ", "Místo: ") + sf.CurrentEnvironment;
                    }
                    text += Environment.NewLine + Environment.NewLine + (p.IsSave ? ii("[Left-click to save to this slot.]", "[Klikni levým tlačítkem pro uložení do této pozice.]") : ii("[Left-click to load from this slot.]", "[Klikni levým tlačítkem pro načtení z této pozice.]"));
                    // When loading, an empty slot shows no text and clears SlotSelected again, so
                    // no slot is left selected to load from; when saving, an empty slot still
                    // shows the save hint.
                    if (!p.IsSave && sf == null)
                    {
                        text = "";
                        p.SlotSelected = -1;
                    }
                    DrawStringSimplified(text, new Rectangle(r.X + 400, r.Y + 110, r.Width - 410, r.Height - 120), colorBlack, fontMedium, TextAlignment.TopLeft);
                }
                DrawButton(MenuButtons.ReturnToGame, ii("[ESC] Return", "[ESC] Zpět"), new Rectangle(r.X + r.Width - 320, r.Y + 610, 300, 40), alfaDialogs, false, false, -1, -1, -1, p, InterfaceControlStyle.BlueButton);
            }
            if (p.Type == PopupType.PlayerMenu) // hlavni player menu
            {
                Rectangle r = new Rectangle(windowSize.Width / 2 - 420, windowSize.Height / 2 - 334, 840, 668);
                spriteBatch.Draw(imgDialogBackBig, r, colorWhite);
                // Three 270-wide tabs sit side by side, and each gets the comparison with
                // PlayerMenuTabSelected as its selected flag, so the current tab is drawn as
                // chosen.
                DrawButton(MenuButtons.CharacterTab, ii("[C] Character", "[C] Postava"), new Rectangle(r.X + 10, r.Y + 10, 270, 40), alfaDialogs, false, PlayerMenuTabSelected == PlayerMenuTab.Character, -1, -1, -1, p, InterfaceControlStyle.BlueButton);
                DrawButton(MenuButtons.InventoryTab, ii("[I] Inventory", "[I] Inventář"), new Rectangle(r.X + 280, r.Y + 10, 270, 40), alfaDialogs, false, PlayerMenuTabSelected == PlayerMenuTab.Inventory, -1, -1, -1, p, InterfaceControlStyle.BlueButton);
                DrawButton(MenuButtons.QuestTab, ii("[J] Quests", "[J] Úkoly"), new Rectangle(r.X + 550, r.Y + 10, 270, 40), alfaDialogs, false, PlayerMenuTabSelected == PlayerMenuTab.Quests, -1, -1, -1, p, InterfaceControlStyle.BlueButton);
                DrawButton(MenuButtons.ReturnToGame, ii("[TAB] Return", "[TAB] Zpět"), new Rectangle(r.X + r.Width - 310, r.Y + r.Height - 50, 300, 40), alfaDialogs, false, false, -1, -1, -1, p, InterfaceControlStyle.BlueButton);

                // ri is the content area between the tabs and the bottom row: 55 pixels are
                // reserved at the top and 50 at the bottom, giving 668 - 105 = 563 pixels of
                // height.
                Rectangle ri = new Rectangle(r.X + 10, r.Y + 55, r.Width - 20, r.Height - 105);

                if (PlayerMenuTabSelected == PlayerMenuTab.Character)
                {
                    // The giant level-up button appears only once XP has reached NewLevelXP, and
                    // its text promises Level + 1 growth points; at level 3 that reads 4.
                    if (Player.XP >= Player.NewLevelXP)
                    {
                        DrawButton(MenuButtons.LevelUp, ii("Level up", "Postoupit na vyšší úroveň") + Environment.NewLine + Environment.NewLine + ii("Click this giant button to gain ", "Klikněte na toto obří tlačítko a získáte ") + (Player.Level + 1) + ii(" growth points. In addition, you health will be replenished to maximum and you'll get some free gold and ammo.", " bodů růstu. Kromě toho se vaše zdraví doplní na maximum a dostanete nějaké zlaťáky a náboje navíc."), new Rectangle(ri.X + 50, ri.Y + 150, ri.Width - 100, ri.Height - 350), alfaDialogs, false, false, -1, -1, -1, p, InterfaceControlStyle.GiantBlueButton);
                    }
                    // Skills are listed in the enumeration order of SkillLevels, one 30-pixel row
                    // each, starting 45 pixels into ri below the growth points line.
                    int position = 0;
                    spriteBatch.DrawString(fontMedium, ii("Growth points: ", "Body růstu: ") + Player.GrowthPoints, new Vector2(ri.X + 5, ri.Y + 5), colorBlack);
                    foreach (KeyValuePair<Skill, int> kvp in Player.SkillLevels)
                    {
                        Rectangle sii = new Rectangle(ri.X + 5, ri.Y + 45 + position * 30, ri.Width - 10, 30);
                        // Hovering a row paints it light gray behind the text, using the popup's
                        // alpha like the other colors here.
                        bool mouseOver = IsMouseOver(sii);
                        if (mouseOver) FillRectangle(sii, Color.FromNonPremultiplied(200, 200, 200, alfaDialogs));
                        DrawStringSimplified(Skill_GetName(kvp.Key), new Rectangle(sii.X + 5, sii.Y, sii.Width - 5, sii.Height), Color.FromNonPremultiplied(0, 0, 0, alfaDialogs), fontMedium, TextAlignment.Left);
                        // The improve hint appears when GrowthPoints exceeds the skill's level,
                        // and the cost shown is level + 1: a skill at 2 costs 3, and the hint
                        // shows once the player has 3 or more points.
                        DrawStringSimplified("" + kvp.Value + (Player.GrowthPoints > kvp.Value ? ii(" (Click to improve this skill for " + (kvp.Value + 1) + " points)", " (Klikni pro vylepšení této dovednosti za " + (kvp.Value + 1) + " bodů.)") : ""), new Rectangle(sii.X + 250, sii.Y, sii.Width - 105, sii.Height), Color.FromNonPremultiplied(0, 0, 0, alfaDialogs), fontMedium, TextAlignment.Left);
                        if (mouseOver)
                        {
                            DrawStringSimplified(Skill_GetName(kvp.Key).ToUpper() + ": " + Skill_GetDescription(kvp.Key), new Rectangle(ri.X + 5, ri.Y + ri.Height - 200, ri.Width - 10, 200), Color.FromNonPremultiplied(0, 0, 0, alfaDialogs), fontMedium, TextAlignment.TopLeft);
                            // The hovered skill is written to selectedSkill while drawing, and its
                            // name and description fill the 200-pixel strip at the bottom of ri.
                            selectedSkill = kvp.Key;
                        }
                        position++;
                    }
                }
                if (PlayerMenuTabSelected == PlayerMenuTab.Quests)
                {
                    // Quests use the same 30-pixel rows, with a 10x10 black bullet on the left and
                    // the text indented 25 pixels. Completed quests get a done prefix, and
                    // hovering shows the instruction in the bottom strip.
                    for (int i = 0; i < Player.Quests.Count; i++)
                    {
                        Rectangle sii = new Rectangle(ri.X + 5, ri.Y + 5 + i * 30, ri.Width - 10, 30);
                        Rectangle tii = new Rectangle(sii.X + 25, sii.Y, sii.Width - 25, sii.Height);
                        bool mouseOver = IsMouseOver(sii);
                        if (mouseOver) FillRectangle(sii, Color.FromNonPremultiplied(200, 200, 200, alfaDialogs));
                        FillRectangle(new Rectangle(sii.X + 5, sii.Y + 10, 10, 10), Color.FromNonPremultiplied(0, 0, 0, alfaDialogs));
                        DrawStringSimplified((Player.Quests[i].Completed ? ii("[DONE] ", "[HOTOVO] ") : "") + Player.Quests[i].Name, tii, Color.FromNonPremultiplied(0, 0, 0, alfaDialogs), fontMedium, TextAlignment.Left);
                        if (mouseOver)
                        {
                            DrawStringSimplified(Player.Quests[i].Name.ToUpper() + ": " + Player.Quests[i].Instruction, new Rectangle(ri.X + 5, ri.Y + ri.Height - 200, ri.Width - 10, 200), Color.FromNonPremultiplied(0, 0, 0, alfaDialogs), fontMedium, TextAlignment.TopLeft);
                        }
                    }
                }
                if (PlayerMenuTabSelected == PlayerMenuTab.Inventory)
                {
                    // Both selections are cleared every frame before the inventory is drawn, so a
                    // value from an earlier frame does not carry over unless this frame's drawing
                    // sets it again.
                    selectedInventory = null;
                    selectedItemNum = null;
                    // The list takes all of ri except its bottom 200 pixels, which go to the
                    // second rectangle below it.
                    DrawInventory(new Rectangle(ri.X, ri.Y, ri.Width, ri.Height - 200), new Rectangle(ri.X, ri.Y + ri.Height - 200, ri.Width, 200), Player.Inventory, false, false, alfaDialogs);
                }
                // The gold line is drawn on every tab, at the bottom left beside the return
                // button.
                spriteBatch.DrawString(fontMediumBold, ii("Gold: ", "Zlato: ") + Player.Gold, new Vector2(r.X + 15, r.Y + r.Height - 40), colorBlack);
            }
            if (p.Type == PopupType.Dialogue) // okno pri dialogu
            {
                Rectangle r = new Rectangle(windowSize.Width / 2 - 420, windowSize.Height / 2 - 334, 840, 668);
                spriteBatch.Draw(imgDialogBackBig, r, colorWhite);
                DrawStringSimplified(p.Text, new Rectangle(r.X + 10, r.Y + 20, r.Width - 20, 50), colorBlack, fontMediumBold, TextAlignment.Top);
                // The portrait sits at the lower left of the box, below the 300-high subtitle area
                // that starts at r.Y+100.
                spriteBatch.Draw(p.Picture, new Rectangle(r.X + 10, r.Y + 420, 200, 200), colorWhite);
                DrawStringSimplified(ii("[TAB] end dialogue; [MOUSE] skip sentence/choose answer", "[TAB] ukončit rozhovor; [MYŠ] přeskočit větu/vybrat odpověď"), new Rectangle(r.X + 10, r.Y + 70, r.Width - 20, 50), colorBlack, fontDebug, TextAlignment.Top);
                DrawStringSimplified(LastSubtitle, new Rectangle(r.X + 10, r.Y + 100, r.Width - 20, 300), colorBlack, fontMedium, TextAlignment.TopLeft);
                // Answer options appear only when no voice lines are queued and a dialogue node is
                // current, so the choices show after the speech has finished.
                if (VoiceQueue.Count == 0 && CurrentDialogue != null)
                {
                    int howManyPossible = 0;
                    // This counting pass applies the same three skip rules as the drawing loop
                    // below, only to learn how many options will show; the two loops must filter
                    // alike, or the buttons will not fill the space reserved for them.
                    for (int i = 0; i < CurrentDialogue.Options.Count; i++) // najdi pocet moznych odpovedi
                    {
                        // A ONETIME option is hidden once Player.Onetimes contains its parameter,
                        // and a QUESTUNKNOWN option is hidden once the player has that quest.
                        if (CurrentDialogue.Options[i].ConditionType == "ONETIME" && Player.Onetimes.Contains(CurrentDialogue.Options[i].ConditionParameter)) continue;
                        if (CurrentDialogue.Options[i].ConditionType == "QUESTUNKNOWN" && Player.GetQuest(CurrentDialogue.Options[i].ConditionParameter) != null) continue;
                        if (CurrentDialogue.Options[i].ConditionType == "QUESTPROGRESS") 
                        {
                            // A QUESTPROGRESS parameter is a quest name and a phase separated by a
                            // space. The option shows only while that quest exists, is at that
                            // phase, and is not completed. A parameter without a space makes
                            // questState[1] throw, and a phase that is not a number makes
                            // Convert.ToInt32 throw.
                            string[] questState = CurrentDialogue.Options[i].ConditionParameter.Split(' ');
                            string questName = questState[0];
                            int phase = Convert.ToInt32(questState[1]);
                            Quest q = Player.GetQuest(questName);
                            if (q == null || q.Phase != phase || q.Completed) continue;
                        }
                      
                        howManyPossible++;
                    }

                    // Options stack upward from the bottom: each is 70 high and 30 pixels are left
                    // below. With three options the first starts at r.Y + 668 - 30 - 210 = r.Y +
                    // 428, and the last ends at r.Y + 638.
                    int position = r.Y + r.Height - 30 - 70 * howManyPossible;

                    // n numbers only the options that are shown, starting at 1, while i stays the
                    // index into CurrentDialogue.Options.
                    int n = 1; // pocitadlo dostupnych odpovedi
                    for (int i = 0; i < CurrentDialogue.Options.Count; i++) // zkontroluj kazdou moznost a vykresli do okna volbu
                    {
                        if (CurrentDialogue.Options[i].ConditionType == "ONETIME" && Player.Onetimes.Contains(CurrentDialogue.Options[i].ConditionParameter)) continue;
                        if (CurrentDialogue.Options[i].ConditionType == "QUESTUNKNOWN" && Player.GetQuest(CurrentDialogue.Options[i].ConditionParameter) != null) continue;
                        if (CurrentDialogue.Options[i].ConditionType == "QUESTPROGRESS")
                        {
                            string[] questState = CurrentDialogue.Options[i].ConditionParameter.Split(' ');
                            string questName = questState[0];
                            int phase = Convert.ToInt32(questState[1]);
                            Quest q = Player.GetQuest(questName);
                            if (q == null || q.Phase != phase || q.Completed) continue;
                        }

                        // The button gets the raw option index i rather than n, so the option can
                        // be found in CurrentDialogue.Options even when earlier ones were skipped.
                        // Alpha is a fixed 255 here rather than alfaDialogs, so the options do not
                        // fade with the popup.
                        DrawButton(MenuButtons.DialogueOption, n + ". " + CurrentDialogue.Options[i].Paraphrase, new Rectangle(r.X + 256, position, 518, 70), 255, false, false, -1, i, -1, p, InterfaceControlStyle.BlueDialogue);
                        position += 70;
                        n++;
                    }
                }
            }
        }
    }
}
