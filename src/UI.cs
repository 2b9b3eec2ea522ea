/*
 * Defines plain data classes for on-screen controls. UIControl carries visibility, an active flag,
 * a bounding rectangle and an optional click callback, and Textbox, Button and ListBox each add
 * their own content fields. Each subclass constructor makes the control start invisible, and no
 * drawing or input handling happens in these classes.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using System.Security.Cryptography;
using BrothersForeverNS;

namespace StormwaveClient.UI_Controls
{
    public class UIControl
    {
        public bool Visible
        {
            get;
            set;
        }
        public bool Active
        {
            get;
            set;
        }
        public Rectangle Rectangle
        {
            get;
            set;
        }
        public Action OnClick
        {
            get;
            set;
        }
        /// <summary>
        /// Runs the click callback if one is set and does nothing otherwise.
        /// </summary>
        public void InvokeClick()
        {
            if (OnClick != null)
            {
                OnClick();
            }
        }

    }
    public class Textbox : UIControl
    {
        public string Text
        {
            get;
            set;
        }
        public bool IsPassword
        {
            get;
            set;
        }
        public SpriteFont Font
        {
            get;
            set;
        }
        /// <summary>
        /// The textbox starts hidden with empty text, and Font may stay null.
        /// </summary>
        public Textbox(Rectangle rect, bool password, SpriteFont font = null)
        {
            this.Visible = false;
            this.IsPassword = password;
            this.Rectangle = rect;
            this.Text = "";
            this.Font = font;
        }
    }
    public class Button : UIControl
    {
        public string Text
        {
            get;
            set;
        }
        public SpriteFont Font
        {
            get;
            set;
        }
        /// <summary>
        /// The button starts hidden with the given caption, and Font may stay null.
        /// </summary>
        public Button(Rectangle rect, string caption, SpriteFont font = null)
        {
            this.Visible = false;
            this.Rectangle = rect;
            this.Text = caption;
            this.Font = font;
        }
    }
    public class ListBox : UIControl
    {
        public List<string> Items;
        public int SelectedIndex;
        /// <summary>
        /// SelectedIndex starts at -1, outside the index range of the empty Items list.
        /// </summary>
        public ListBox(Rectangle rect)
        {
            this.Visible = false;
            this.Rectangle = rect;
            this.SelectedIndex = -1;
            this.Items = new List<string>();
        }
    }

}
