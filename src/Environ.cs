/*
 * Holds one game area: a Width by Height grid of Policko fields, render chunks, structures, NPCs,
 * named field groups in Tags, and a list of dead monster numbers. Static helpers map area names to
 * small integer indices. Instance helpers pick a spawn point and facing from the area Name and
 * from where the player came from. Display properties translate the name for the current language.
 * Every lookup is an exact, case-sensitive match on Name.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;

using Microsoft.Xna.Framework;

namespace BrothersForeverNS
{
    public class Environ
    {
        public string Name;
        public bool LoadedIntoMemory;
        public int Width, Height;
        public Policko[,] Fields;
        public Texture2D Minimap;
        public int CeilingLevel;
        public bool Indoors;
        public Texture2D Icon;

        public List<Masschunk> Chunks = new List<Masschunk>();
        public List<Obstacle> Structures = new List<Obstacle>();

        public List<Monster> NPCs = new List<Monster>();

        public Dictionary<string, List<Policko>> Tags = new Dictionary<string, List<Policko>>();

        /// <summary>
        /// Integer entries per dead monster. Nothing in this class adds to or reads from the list.
        /// </summary>
        public List<int> DeadMonsters = new List<int>();

        public static int Streamstep =0,
                          AbandonedTemple = 1;
        
        /// <summary>
        /// Any string other than "Abandoned Temple" maps to Streamstep, index 0. That includes
        /// unknown or misspelled names.
        /// </summary>
        public static int FromString(string environ)
        {
            switch (environ)
            {
                case "Streamstep":
                    return Streamstep;
                case "Abandoned Temple":
                    return AbandonedTemple;
                default:
                    return Streamstep;
            }
        }

        /// <summary>
        /// Returning from "death" to Streamstep places the player at (95, 17). Any other origin
        /// places the player at (143, 243). The temple ignores the origin entirely.
        /// </summary>
        internal Vector2 GetDefaultLocationFrom(string beforelocation)
        {
            switch (Name)
            {
                case "Streamstep":
                    if (beforelocation == "death")
                    {
                        return new Vector2(95f, 17f);
                    }
                    else
                    {
                        return new Vector2(143f, 243f);
                    }
                case "Abandoned Temple":
                    return new Vector2(2.5f, 21.5f);
                default:
                    return new Vector2(4f, 4f);
            }
        }

        /// <summary>
        /// Pairs with GetDefaultLocationFrom. The death spawn in Streamstep faces +Y, and other
        /// arrivals face -Y.
        /// </summary>
        internal Vector2 GetDefaultHeadingFrom(string beforelocation)
        {
            switch (Name)
            {
                case "Streamstep":
                    if (beforelocation == "death")
                    {
                        return new Vector2(0f, 1f);
                    }
                    else
                    {
                        return new Vector2(0f, -1f);
                    }
                case "Abandoned Temple":
                    return new Vector2(1f, 0f);
                default:
                    return new Vector2(4f, 4f);
            }
        }

        /// <summary>
        /// Only the name and the two textures are set here. Fields, sizes and the load flag keep
        /// their defaults until filled elsewhere.
        /// </summary>
        public Environ(string name, Texture2D minimap, Texture2D icon)
        {
            Name = name;
            Icon = icon;
            Minimap = minimap;
        }

        public string DisplayName
        {
            get
            {
                switch(BrothersForever.CurrentLanguage)
                {
                    case LanguageID.English:
                        return Name;
                    default:
                        switch(Name)
                        {
                            case "Streamstep":
                                return "Potokrok";
                            case "Abandoned Temple":
                                return "Opuštěný chrám";
                            default:
                                return Name;
                        }
                }
            }
        }

        /// <summary>
        /// The declined form of the area name, for use inside sentences. English has no separate
        /// form and returns Name.
        /// </summary>
        public string DisplayNameGenitive
        {
            get
            {
                switch (BrothersForever.CurrentLanguage)
                {
                    case LanguageID.English:
                        return Name;
                    default:
                        switch (Name)
                        {
                            case "Streamstep":
                                return "Potokroku";
                            case "Abandoned Temple":
                                return "Opuštěného chrámu";
                            default:
                                return Name;
                        }
                }
            }
        }
    }
}
