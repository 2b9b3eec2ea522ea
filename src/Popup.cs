/*
 * Describes one modal dialog: its PopupType, text, picture, tag, buttons and type-specific data
 * such as inventories, an item or save slots. Static factories and overloaded constructors fill
 * the fields each type needs. Field initialisers run before any constructor body, so Buttons and
 * Savefiles already exist when constructors add to them. Alfa and AlfaDescending hold its fade
 * state.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using System.Collections.Generic;
using System.IO;

namespace BrothersForeverNS
{
    public class Popup
    {
        public PopupType Type;
        public string Text;
        public string Tag;
        public Texture2D Picture;
        public Inventory MerchantInventory, SellerInventory;
        public Item Item;
        public int SlotSelected;
        public bool IsSave;

        public List<Savefile> Savefiles = new List<Savefile>();

        public static Popup CreateEscMenu()
        {
            Popup p = new Popup();
            p.Type = PopupType.EscMenu;
            return p;
        }

        public static Popup CreateFeedback()
        {
            return new Popup(PopupType.SendFeedback);
        }

        public static Popup CreateConfirm(string text, Texture2D picture, string maintag, string tagbutton1, string button1text, string button2text)
        {
            return new Popup(PopupType.Confirm, text, picture, maintag, tagbutton1, button1text, button2text);
        }

        public static Popup CreateOptions()
        {
            return new Popup(PopupType.Options);
        }

        /// <summary>
        /// Savefiles always gets exactly 10 entries, one per slot 0 to 9, with null for a missing
        /// file. This keeps a list index equal to its slot number.
        /// </summary>
        public static Popup CreateSaveLoadDialog(bool isSave)
        {
            Popup p = new Popup(PopupType.SaveLoad);
            p.IsSave = isSave;
            for (int i = 0; i < 10; i++)
            {
                if (System.IO.File.Exists(BrothersForever.settingsDirectory + "/Save" + i + ".xml"))
                {
                  Savefile s = new Savefile();
                  s.LoadFrom(BrothersForever.settingsDirectory + "/Save" + i + ".xml");
                    p.Savefiles.Add(s);
                }
                else
                    p.Savefiles.Add(null);
            } 
            return p;
        }

        public List<PopupButton> Buttons = new List<PopupButton>();

        public Popup()
        {
        }

        public Popup(PopupType type)
        {
            Type = type;
        }

        /// <summary>
        /// For trade popups, Text holds the merchant's name rather than a message.
        /// </summary>
        public Popup(PopupType popuptype_trade, string merchantname, Inventory merchantInventory)
        {
            Type = popuptype_trade;
            Text = merchantname;
            MerchantInventory = merchantInventory;
        }

        public float Alfa;
        public bool AlfaDescending;

        /// <summary>
        /// Notice the player of either acquiring an item or completing a challenge for him. Use "Tag" to determine for yes (id=0) or for no (id=1) respectively.
        /// </summary>
        public Popup(PopupType popuptype_confirm, string text, Texture2D picture, 
                     string maintag, string tagbutton1, string button1text, string button2text)
        {
            Type = popuptype_confirm;
            Text = text;
            Picture = picture;
            Tag = maintag;
            // Only the first button carries a tag. The second button gets an empty tag.
            Buttons.Add(new PopupButton(0, button1text, tagbutton1));
            Buttons.Add(new PopupButton(1, button2text, ""));
        }

        /// <summary>
        /// Ask the player a riddle with four answers (id=0,1,2,3).
        /// </summary>
        public Popup(PopupType popuptype_riddle, string text, string maintag, string button1text, string button2text, string button3text, string button4text)
        {
            Type = popuptype_riddle;
            Text = text;
            Tag = maintag;
            // Button IDs run from 0 to 3, while their tags run from "1" to "4", one higher than
            // each ID.
            Buttons.Add(new PopupButton(0, button1text, "1"));
            Buttons.Add(new PopupButton(1, button2text, "2"));
            Buttons.Add(new PopupButton(2, button3text, "3"));
            Buttons.Add(new PopupButton(3, button4text, "4"));
        }

        public Popup(PopupType popuptype_dialogue, DialoguePerson person)
        {
            Type = popuptype_dialogue;
            Text = person.Name;
            Picture = person.Face;
        }

        public static Popup CreatePlayerMenu()
        {
            return new Popup(PopupType.PlayerMenu);
        }
    }

    /// <summary>
    /// One clickable choice in a popup: the ID identifies it by position, Caption is the label
    /// shown, and Tag is the button's own payload.
    /// </summary>
    public class PopupButton
    {
        public int ID;
        public string Tag;
        public string Caption;

        public PopupButton(int id, string caption, string tag)
        {
            ID = id;
            Tag = tag;
            Caption = caption;
        }
    }
}
