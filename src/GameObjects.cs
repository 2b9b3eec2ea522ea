/*
 * Holds the game's save state and runtime object types. Savefile turns its fields and the small
 * Saved* record classes into one XML tree through nested Serialize overloads, where each value
 * becomes an element whose text is the formatted value. Deserialize reads that tree back by
 * looking fields up by element name, not by position. Item derives its icon, cost and display text
 * from its name alone. Inventory keeps a flat item list plus a grouped, sorted count view that
 * only Recalc rebuilds. Program runs the game and writes any unhandled exception to a temporary
 * text file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System.IO;
using System.Diagnostics;
using System.Xml.Linq;

namespace BrothersForeverNS
{
    /// <summary>
    /// In-memory form of one save. SaveTo writes every field except Filename to XML, and LoadFrom
    /// reads them back into this same instance, replacing its collections.
    /// </summary>
    public class Savefile
    {
        /// <summary>
        /// Path of the last file saved to or loaded from. SaveTo and LoadFrom set it, but it is
        /// never written into the XML itself.
        /// </summary>
        public string Filename;

        public string Name;

        public int CharacterLevel;
        public int CharacterXp;
        public int CharacterNewLevelXp;
        /// <summary>
        /// Skill levels keyed by enum value. Each pair is written as a Skill element and re-added
        /// on load, where a repeated skill name makes Dictionary.Add throw.
        /// </summary>
        public Dictionary<Skill, int> Skills = new Dictionary<Skill, int>();
        public int CharacterEquippedWeaponID;
        public float CharacterHP;
        public float CharacterMaxHP;
        public int GrowthPoints;

        public Vector2 CharacterLocation;
        public float CharacterRotation;
        public float CharacterYAngle;

        public int CharacterAmmo;

        public List<Savedquest> Quests = new List<Savedquest>();

        public Savedinventory Inventory = new Savedinventory();

        /// <summary>
        /// Plain strings, stored one per Onetime element in list order.
        /// </summary>
        public List<string> OneTimes = new List<string>();

        public string CurrentEnvironment;

        /// <summary>
        /// Monsters still alive, with enough state for the Savedmonster constructor to rebuild each
        /// one.
        /// </summary>
        public List<Savedmonster> ActiveMonsters = new List<Savedmonster>();
        /// <summary>
        /// A dead monster is kept only as its ID plus environment name.
        /// </summary>
        public List<Savedmonsterdeath> DeadInactiveMonsters = new List<Savedmonsterdeath>();

        /// <summary>
        /// Per-obstacle state such as lock, open flag and contents, each tagged with the
        /// environment it belongs to.
        /// </summary>
        public List<Savedobstacle> Obstacles = new List<Savedobstacle>();

        /// <summary>
        /// Builds the whole tree in memory under a Save root and only then writes it, so
        /// XDocument.Save replaces the file in one call. A null string field such as Name or
        /// CurrentEnvironment makes the XText constructor throw before anything reaches the file.
        /// </summary>
        public void SaveTo(string filename)
        {
            Filename = filename;

            XDocument document = new XDocument();
            XElement root = Serialize("Save", this);

            document.Add(root);
            document.Save(filename);
        }
        /// <summary>
        /// Reads into this existing object instead of returning a new one. Filename is updated
        /// before parsing, so it changes even if loading then throws on a missing or malformed
        /// element.
        /// </summary>
        public void LoadFrom(string filename)
        {
            Filename = filename;

            XDocument document = XDocument.Load(filename);
            XElement root = document.Root;

            Deserialize(this, root);
        }

        /// <summary>
        /// Integers use their default ToString text, which Deserialize reads back with
        /// Convert.ToInt32.
        /// </summary>
        public static XElement Serialize(string nodename, int integer)
        {
            XElement element = new XElement(nodename);
            XText text = new XText(integer.ToString());
            element.Add(text);
            return element;
        }
        /// <summary>
        /// Floats are rounded to three decimals. For example, 12.34567 becomes "12.346" under a
        /// culture with a period decimal point, so a reloaded value can differ slightly from the
        /// saved one.
        /// </summary>
        public static XElement Serialize(string nodename, float floating)
        {
            XElement element = new XElement(nodename);
            XText text = new XText(floating.ToString("0.000"));
            element.Add(text);
            return element;
        }
        /// <summary>
        /// Stores both components in one text node as X:Y with three decimals each. For example,
        /// (3.5, -2) becomes "3.500:-2.000", which DeserializeVector2 splits on the colon to undo.
        /// </summary>
        public static XElement Serialize(string nodename, Vector2 vector2)
        {
            XElement element = new XElement(nodename);
            XText text = new XText(vector2.X.ToString("0.000") + ":" + vector2.Y.ToString("0.000"));
            element.Add(text);
            return element;
        }
        /// <summary>
        /// Used for names, IDs and item names alike. The text goes in unchanged, and LINQ to XML
        /// handles escaping of special characters.
        /// </summary>
        public static XElement Serialize(string nodename, string text)
        {
            XElement element = new XElement(nodename);
            XText node = new XText(text);
            element.Add(node);
            return element;
        }
        /// <summary>
        /// Writes a wrapper element with Skillname and Skillvalue children. The enum's ToString
        /// name is what Enum.Parse in Deserialize expects back.
        /// </summary>
        private static XElement Serialize(string nodename, Skill skill, int skillvalue)
        {
            XElement element = new XElement(nodename);
            XElement skillname = new XElement("Skillname");
            skillname.Add(new XText(skill.ToString()));
            XElement skl = new XElement("Skillvalue");
            skl.Add(new XText(skillvalue.ToString()));

            element.Add(skillname);
            element.Add(skl);
            return element;
        }
        /// <summary>
        /// A null inventory still produces its element, just with no children. DeserializeInventory
        /// maps that empty element back to null, so null survives a round trip. Otherwise Gold
        /// comes first, then one Item per entry in list order.
        /// </summary>
        public static XElement Serialize(string nodename, Savedinventory inv)
        {
            XElement element = new XElement(nodename);
            if (inv == null)
            {
                return element;
            }
            element.Add(Serialize("Gold", inv.Gold));
            foreach (string item in inv.Items)
            {
                element.Add(Serialize("Item", item));
            }
            return element;
        }
        /// <summary>
        /// Writes the five fields that the Monster case in Deserialize needs to call the
        /// Savedmonster constructor.
        /// </summary>
        public static XElement Serialize(string nodename, Savedmonster monster)
        {
            XElement element = new XElement(nodename);
            element.Add(Serialize("HP", monster.HP));
            element.Add(Serialize("ID", monster.ID));
            element.Add(Serialize("Location", monster.Location));
            element.Add(Serialize("Type", monster.Type));
            element.Add(Serialize("Alert", monster.Alert));

            return element;
        }
        /// <summary>
        /// Only the ID and environment name are written for a dead monster.
        /// </summary>
        public static XElement Serialize(string nodename, Savedmonsterdeath death)
        {
            XElement element = new XElement(nodename);
            element.Add(Serialize("Environment", death.Environment));
            element.Add(Serialize("ID", death.ID));
            return element;
        }
        /// <summary>
        /// Writes lowercase true and false, matching the exact "true" comparison used when reading.
        /// Any other text reads back as false.
        /// </summary>
        public static XElement Serialize(string nodename, bool boolean)
        {
            XElement element = new XElement(nodename);
            element.Add(new XText(boolean ? "true" : "false"));
            return element;
        }
        /// <summary>
        /// Child order does not matter to loading, which finds each field by name. The nested
        /// Inventory goes through the inventory overload, so an obstacle without contents saves as
        /// an empty Inventory element.
        /// </summary>
        public static XElement Serialize(string nodename, Savedobstacle obstacle)
        {
            XElement element = new XElement(nodename);
            element.Add(Serialize("ID", obstacle.ID));
            element.Add(Serialize("Environment", obstacle.Environment));
            element.Add(Serialize("Inventory", obstacle.Inventory));
            element.Add(Serialize("Location", obstacle.Location));
            element.Add(Serialize("Locked", obstacle.Locked));
            element.Add(Serialize("MonsterName", obstacle.MonsterName));
            element.Add(Serialize("Open", obstacle.Open));
            element.Add(Serialize("RiddleID", obstacle.RiddleID));

            return element;
        }
        /// <summary>
        /// The quest fields appear in the XML under the shorter names Completed, ID and Phase.
        /// </summary>
        public static XElement Serialize(string nodename, Savedquest quest)
        {
            XElement element = new XElement(nodename);
            element.Add(Serialize("Completed", quest.QuestCompleted));
            element.Add(Serialize("ID", quest.QuestID));
            element.Add(Serialize("Phase", quest.QuestPhase));

            return element;
        }

        /// <summary>
        /// Writes scalars first, then one element per quest, the inventory, the one-time strings,
        /// skills, obstacles, dead monsters and active monsters. Empty collections simply add no
        /// elements.
        /// </summary>
        public static XElement Serialize(string nodename, Savefile savefile)
        {
            XElement element = new XElement(nodename);
            element.Add(Serialize("CharacterLevel", savefile.CharacterLevel));
            element.Add(Serialize("CharacterXp", savefile.CharacterXp));
            element.Add(Serialize("CharacterNewLevelXp", savefile.CharacterNewLevelXp));
            element.Add(Serialize("CharacterEquippedWeaponID", savefile.CharacterEquippedWeaponID));
            element.Add(Serialize("CharacterHP", savefile.CharacterHP));
            element.Add(Serialize("CharacterMaxHP", savefile.CharacterMaxHP));
            element.Add(Serialize("CharacterLocation", savefile.CharacterLocation));
            element.Add(Serialize("CharacterRotation", savefile.CharacterRotation));
            element.Add(Serialize("CharacterYAngle", savefile.CharacterYAngle));
            element.Add(Serialize("CharacterAmmo", savefile.CharacterAmmo));
            element.Add(Serialize("CurrentEnvironment", savefile.CurrentEnvironment));
            element.Add(Serialize("GrowthPoints", savefile.GrowthPoints));
            element.Add(Serialize("Name", savefile.Name));

            foreach (Savedquest quest in savefile.Quests)
            {
                element.Add(Serialize("Quest", quest));
            }
            element.Add(Serialize("CharacterInventory", savefile.Inventory));
            foreach (string onetime in savefile.OneTimes)
            {
                element.Add(Serialize("Onetime", onetime));
            }
            foreach (KeyValuePair<Skill,int> skill in savefile.Skills)
	        {
                element.Add(Serialize("Skill", skill.Key, skill.Value));
	        }
            foreach (Savedobstacle obst in savefile.Obstacles)
            {
                element.Add(Serialize("Obstacle", obst));
            }
            foreach (Savedmonsterdeath monsd in savefile.DeadInactiveMonsters)
            {
                element.Add(Serialize("DeadMonster", monsd));
            }
            foreach (Savedmonster monster in savefile.ActiveMonsters)
            {
                element.Add(Serialize("Monster", monster));
            }
            
                return element;
        }
        /// <summary>
        /// Expects the X:Y form produced by the Vector2 overload of Serialize. Text without a colon
        /// leaves words with one entry, and indexing words[1] then throws.
        /// </summary>
        public static Vector2 DeserializeVector2(string text)
        {
            string[] words = text.Split(':');
            return new Vector2(Convert.ToSingle(words[0]), Convert.ToSingle(words[1]));
        }
        /// <summary>
        /// Returns null when the element has no descendants at all, which is how a null inventory
        /// is saved. Otherwise a Gold child is required, and every Item at any depth below the
        /// element is added in document order.
        /// </summary>
        public static Savedinventory DeserializeInventory(XElement element)
        {
            if (element.Descendants().Count() == 0)
            {
                return null;
            }
            Savedinventory result = new Savedinventory();
            result.Gold = Convert.ToInt32(element.Descendants("Gold").First().Value);
            foreach (XElement elem in element.Descendants("Item"))
            {
                result.Items.Add(elem.Value);
            }
            return result;
        }
        /// <summary>
        /// Fills savefile in place. Each scalar comes from the first element of that name anywhere
        /// under root, and First throws if it is missing, so a file lacking any of these fields
        /// fails to load.
        /// </summary>
        public static void Deserialize(Savefile savefile, XElement root)
        {
            savefile.Name = root.Descendants("Name").First().Value;
            savefile.CharacterAmmo = Convert.ToInt32(root.Descendants("CharacterAmmo").First().Value);
            savefile.CharacterEquippedWeaponID = Convert.ToInt32(root.Descendants("CharacterEquippedWeaponID").First().Value);
            savefile.CharacterHP = Convert.ToSingle(root.Descendants("CharacterHP").First().Value);
            savefile.CharacterLevel = Convert.ToInt32(root.Descendants("CharacterLevel").First().Value);
            savefile.CharacterLocation = DeserializeVector2(root.Descendants("CharacterLocation").First().Value);
            savefile.CharacterMaxHP = Convert.ToSingle(root.Descendants("CharacterMaxHP").First().Value);
            savefile.CharacterNewLevelXp = Convert.ToInt32(root.Descendants("CharacterNewLevelXp").First().Value);
            savefile.CharacterRotation = Convert.ToSingle(root.Descendants("CharacterRotation").First().Value);
            savefile.CharacterXp = Convert.ToInt32(root.Descendants("CharacterXp").First().Value);
            savefile.CharacterYAngle = Convert.ToSingle(root.Descendants("CharacterYAngle").First().Value);
            savefile.CurrentEnvironment = root.Descendants("CurrentEnvironment").First().Value;
            savefile.GrowthPoints = Convert.ToInt32(root.Descendants("GrowthPoints").First().Value);
            // Fresh collections replace any left from earlier use, so loading into a reused
            // Savefile does not merge old quests, monsters or skills with the file's own.
            savefile.Skills = new Dictionary<Skill, int>();
            savefile.Quests = new List<Savedquest>();
            savefile.OneTimes = new List<string>();
            savefile.Inventory = new Savedinventory();
            savefile.Obstacles = new List<Savedobstacle>();
            savefile.DeadInactiveMonsters = new List<Savedmonsterdeath>();
            savefile.ActiveMonsters = new List<Savedmonster>();
            // Descendants walks every element at every depth, but only the container names below
            // match a case. Their children, such as ID, Item or Gold, fall through to default. An
            // obstacle's own Inventory child has a different name from CharacterInventory, so it
            // is never taken for the player's inventory.
            foreach (XElement elem in root.Descendants())
            {
                switch (elem.Name.ToString())
                {
                    case "Quest":
                        string id = elem.Descendants("ID").First().Value;
                        bool completed = elem.Descendants("Completed").First().Value == "true";
                        int phase = Convert.ToInt32(elem.Descendants("Phase").First().Value);
                        savefile.Quests.Add(new Savedquest(id, completed, phase));
                        break;
                    case "CharacterInventory":
                        // An empty CharacterInventory element yields null here, replacing the new
                        // Savedinventory assigned above.
                        savefile.Inventory = DeserializeInventory(elem);
                        break;
                    case "Obstacle":
                        // Each field is looked up by name inside this Obstacle element, so the
                        // order of the fields in the file does not matter.
                        int kodu = Convert.ToInt32(elem.Descendants("ID").First().Value);
                        Savedinventory sinv = DeserializeInventory(elem.Descendants("Inventory").First());
                        Vector2 pozice = DeserializeVector2(elem.Descendants("Location").First().Value);
                        bool zamknuto = elem.Descendants("Locked").First().Value == "true";
                        string jmeno = elem.Descendants("MonsterName").First().Value;
                        bool otevreno = elem.Descendants("Open").First().Value == "true";
                        int riddleid = Convert.ToInt32(elem.Descendants("RiddleID").First().Value);
                        string env = elem.Descendants("Environment").First().Value;
                        savefile.Obstacles.Add(new Savedobstacle(kodu, env, zamknuto, otevreno, sinv, riddleid, pozice, jmeno));
                        break;
                    case "Onetime":
                        savefile.OneTimes.Add(elem.Value);
                        break;
                    case "DeadMonster":
                        string deadEnv = elem.Descendants("Environment").First().Value;
                        int deadID = Convert.ToInt32(elem.Descendants("ID").First().Value);
                        savefile.DeadInactiveMonsters.Add(new Savedmonsterdeath(deadID, deadEnv));
                        break;
                    case "Monster":
                        int idnepritele = Convert.ToInt32(elem.Descendants("ID").First().Value);
                        float HP = Convert.ToSingle(elem.Descendants("HP").First().Value);
                        Vector2 pozicenepritele = DeserializeVector2(elem.Descendants("Location").First().Value);
                        string typnepritele = elem.Descendants("Type").First().Value;
                        bool alert = elem.Descendants("Alert").First().Value == "true";
                        savefile.ActiveMonsters.Add(new Savedmonster(idnepritele, typnepritele, HP, pozicenepritele, alert));
                        break;
                    case "Skill":
                        // Enum.Parse throws for a Skillname that is not a Skill member, and
                        // Dictionary.Add throws if the same skill appears twice.
                        Skill sk = (Skill)Enum.Parse(typeof(Skill), elem.Descendants("Skillname").First().Value);
                        int skv = Convert.ToInt32(elem.Descendants("Skillvalue").First().Value);
                        savefile.Skills.Add(sk, skv);
                        break;
                    default:
                        break;
                }
            }
        }
    }
    /// <summary>
    /// Saved state of one obstacle. Inventory may be null; it is saved as an empty element and read
    /// back as null.
    /// </summary>
    public class Savedobstacle
    {
        public string Environment;

        public int ID;
        public bool Locked;
        public bool Open;
        public Savedinventory Inventory;
        public int RiddleID;
        public Vector2 Location;
        public string MonsterName;
        public Savedobstacle(int id, string environ, bool locked, bool open, Savedinventory inv, int riddleid, Vector2 loc, string monsname)
        {
            ID = id;
            Environment = environ;
            Locked = locked;
            Open = open;
            Inventory = inv;
            RiddleID = riddleid;
            Location = loc;
            MonsterName = monsname;
        }
    }
    /// <summary>
    /// Saved state of a living monster, rebuilt from a Monster element by Deserialize.
    /// </summary>
    public class Savedmonster
    {
        public int ID;
        public string Type;
        public float HP;
        public bool Alert;
        public Vector2 Location;
        public Savedmonster(int id, string typ, float hp, Vector2 loc, bool alert)
        {
            ID = id;
            Type = typ;
            HP = hp;
            Location = loc;
            Alert = alert;
        }
    }
    public class Savedmonsterdeath
    {
        public int ID;
        public string Environment;
        public Savedmonsterdeath(int id, string environ)
        {
            ID = id;
            Environment = environ;
        }
    }
    /// <summary>
    /// Gold plus item names as plain strings, with no item properties stored.
    /// </summary>
    public class Savedinventory
    {
        public int Gold;
        public List<string> Items = new List<string>();
    }
    public class Savedquest
    {
        public string QuestID;
        public bool QuestCompleted;
        public int QuestPhase;
        public Savedquest(string id, bool completed, int phase)
        {
            QuestID = id;
            QuestCompleted = completed;
            QuestPhase = phase;
        }
    }
    /// <summary>
    /// An item whose display text, icon, price and flags all come from its Name through
    /// GetPropertiesFromName. Inventory treats items with equal Name strings as the same kind.
    /// </summary>
    public class Item
    {
        public string Name;
        public string DisplayName;
        public bool Consumable;
        public Texture2DID Icon;
        public string Description;
        public bool QuestItem;
        public int Cost;

        public Item(string name)
        {
            Name = name;
            GetPropertiesFromName();
        }
        /// <summary>
        /// Splits Name at the first plus sign into a base name and an optional number, then sets
        /// properties by the base name. For example, "Antique Item +3" gives "Antique Item" and 3.
        /// A name without a plus gives number 0, and int.Parse throws if the text after the plus is
        /// not a whole number.
        /// </summary>
        public void GetPropertiesFromName()
        {
            // Both flags are reset first because only some cases below set them. Cost and
            // Description are not reset, so a case that skips them leaves their earlier values in
            // place.
            QuestItem = false;
            Consumable = false;

            string[] words = Name.Split(new char[] { '+' }, 2);
            string nam = words[0].Trim();
            string s_num = "";
            int num = 0;
            if (words.Length > 1)
            {
                s_num = words[1];
            }
            if (s_num != "")
            {
                num = int.Parse(s_num);
            }

            switch (nam)
            {                
                case "Ammo Kit":
                    Consumable = true;
                    Icon = Texture2DID.Ammobox;
                    Description = BrothersForever.ii("Unpacking this kit gives you 40 additional bullets.", "Rozbalením této krabičky získáte 40 dalších nábojů.");
                    DisplayName = BrothersForever.ii("Ammo Kit", "Krabička s náboji");
                    Cost = 100;
                    break;
                case "Health Kit":
                    Consumable = true;
                    Icon = Texture2DID.Healthbox;
                    Description = BrothersForever.ii("Unwrap this to regain your hitpoints.", "Rozbalte tohle, aby se vaše životy doplnily na maximum.");
                    DisplayName = BrothersForever.ii("Health Kit", "Krabička s životy");
                    Cost = 200;
                    break;
                case "Goldfish":
                    Icon = Texture2DID.Goldfish;
                    Description = BrothersForever.ii("This item is useless. You should sell it.", "Tenhle předmět je na nic. Měl byste ho prodat.");
                    DisplayName = BrothersForever.ii("Goldfish", "Zlatá rybka");
                    Cost = 150;
                    break;
                case "Antique Item":
                    Icon = Texture2DID.AntiqueTrinket;
                    Description = BrothersForever.ii("This item is useless. You should sell it.", "Tenhle předmět je na nic. Měl byste ho prodat.");
                    DisplayName = BrothersForever.ii("Antique Item +" + num, "Starožitný předmět +" + num);
                    // The price grows by 40 per plus level. For example, +3 costs 140 + 40 * 3 =
                    // 260.
                    Cost = 140 + 40 * num;
                    break;
                case "Silver Chalice":
                    Icon = Texture2DID.SilverChalice;
                    Description = BrothersForever.ii("This is an ancient relic that belongs to Streamstep. You should return it to the Town Hall.", "Tato starodávná relikvie patří Potokroku. Měl bych ji vrátit na radnici.");
                    DisplayName = BrothersForever.ii("Silver Chalice", "Stříbrný kalich");
                    // Quest item with no sale value.
                    Cost = 0;
                    QuestItem = true;
                    break;
                // Weapons only get an icon and display name. Cost stays 0 and Description stays
                // null on a newly built item.
                case "Pistol":
                    Icon = Texture2DID.Pistol;
                    DisplayName = BrothersForever.ii("Pistol", "Pistole");
                    break;
                case "Shotgun":
                    Icon = Texture2DID.Shotgun;
                    DisplayName = BrothersForever.ii("Shotgun", "Brokovnice");
                    break;
                case "Assault Rifle":
                    Icon = Texture2DID.AssaultRifle;
                    DisplayName = BrothersForever.ii("Assault Rifle", "Útočná puška");
                    break;
                // Any unrecognised base name still yields an item, shown with the assault rifle
                // icon and a display name of the form :name:number:. For example, "Rope" gives
                // ":Rope:0:".
                default:
                    Icon = Texture2DID.AssaultRifle;
                    DisplayName = ":" + nam + ":" + num + ":";
                    break;
            }
        }

        /// <summary>
        /// Each of these properties builds a new Item on every read, so callers never share one
        /// instance.
        /// </summary>
        public static Item AmmoKit
        {
            get
            {
                return new Item("Ammo Kit");
            }
        }
        public static Item HealthKit
        {
            get
            {
                return new Item("Health Kit");
            }
        }
        public static Item Goldfish
        {
            get
            {
                return new Item("Goldfish");
            }
        }
        /// <summary>
        /// Builds the name in the "base +number" form that GetPropertiesFromName parses. For
        /// example, 2 gives "Antique Item +2".
        /// </summary>
        public static Item AntiqueTrinket(int plusvalue)
        {
            return new Item("Antique Item +" + plusvalue);
        }
        public static Item SilverChalice
        {
            get
            {
                return new Item("Silver Chalice");
            }
        }
    }
    /// <summary>
    /// One row of the grouped inventory view: a representative Item and how many items in the list
    /// share its Name.
    /// </summary>
    public class ItemNum
    {
        public Item Item;
        public int Count;
        public ItemNum(Item item, int count)
        {
            Item = item;
            Count = count;
        }
    }
    /// <summary>
    /// Items is the actual content. ItemNums is a derived view that only Recalc rebuilds, so code
    /// that changes Items directly must call Recalc before reading the grouped view.
    /// </summary>
    public class Inventory
    {
        public int Gold;
        public List<Item> Items = new List<Item>();
        public List<ItemNum> ItemNums = new List<ItemNum>();

        public Inventory(int gold)
        {
            Gold = gold;
        }
        /// <summary>
        /// Rebuilds ItemNums from scratch, merging items by Name and keeping groups in ascending
        /// string.CompareTo order. Each new name is inserted before the first group whose name
        /// compares greater. For example, Items Goldfish, Ammo Kit, Goldfish gives Goldfish 1, then
        /// Ammo Kit inserted ahead of it, then Goldfish counted again: Ammo Kit 1, Goldfish 2. Each
        /// group keeps the first Item instance seen with that name.
        /// </summary>
        public void Recalc()
        {
            ItemNums.Clear();
            foreach (Item item in Items)
            {
                bool found = false;
                foreach (ItemNum num in ItemNums)
                {
                    if (num.Item.Name == item.Name)
                    {
                        found = true;
                        num.Count++;
                        break;
                    }
                }
                if (!found)
                {
                    if (ItemNums.Count == 0)
                    {
                        ItemNums.Add(new ItemNum(item, 1));
                    }
                    else
                    {
                        bool inserted = false;
                        for (int i = 0; i < ItemNums.Count; i++)
                        {
                            if (ItemNums[i].Item.Name.CompareTo(item.Name) > 0)
                            {
                                ItemNums.Insert(i, new ItemNum(item, 1));
                                inserted = true;
                                break;
                            }
                        }
                        // The name sorts after every existing group, so it goes at the end.
                        if (!inserted)
                        {
                            ItemNums.Add(new ItemNum(item, 1));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes the first item whose Name matches, which need not be the same instance, then
        /// regroups. If nothing matches, Items is unchanged, but ItemNums is still rebuilt.
        /// </summary>
        internal void RemoveOne(Item item)
        {
            for (int index = 0; index < Items.Count; index++)
            {
                if (Items[index].Name == item.Name)
                {
                    Items.RemoveAt(index);
                    break;
                }
            }
            Recalc();
        }
    }
    /// <summary>
    /// Shared state for any moving character. These defaults apply unless a subclass constructor or
    /// a caller overwrites them.
    /// </summary>
    public class Agent
    {
        public float HP = 10;
        public float MaxHP = 10;
        public Vector2 Heading = new Vector2(1, 0);
        /// <summary>
        /// Starts at the creation time, so the expiry moment has already arrived when the agent is
        /// made.
        /// </summary>
        public DateTime WeaponCooldownExpires = DateTime.Now;
        public float Height = 1f;
        public float Reach = 7;
        public float MonsterReach = 70;
        public float MinVitesse = 1;
        public float VitesseAcceleration = 9;
        public Vector2 Location
        {
            get;
            set;
        }
        public float YAngle;
        public float BasicAltitude;
        public float Vitesse;
        public float Rotation;
        public float Charge;
        public int Ammo;
        
        /// <summary>
        /// Starts every agent at (1, 1) until a caller or subclass moves it.
        /// </summary>
        public Agent()
        {
            Location = new Vector2(1, 1);
        }
    }
    public class Monster : Agent
    {
        public bool Alert;
        public bool Ranged;
        public bool Friendly;
        public Texture2D Texture;
        public int XP;
        public int PersonalID;
        /// <summary>
        /// These are static fields, not constants, so their values can be reassigned at run time.
        /// </summary>
        public static int GREEN_MONSTER = 0, BLUE_MONSTER = 1, VLADA = 2, MYSAK = 3;
        public string Name;
        /// <summary>
        /// Returns Name unchanged when the language is English or when the name has no mapping.
        /// Otherwise it translates the three monster names listed below.
        /// </summary>
        public string DisplayName
        {
            get
            {
                if (BrothersForever.CurrentLanguage == LanguageID.English)
                {
                    return Name;
                }
                switch (Name)
                {
                    case "Green Monster":
                        return "Zelená příšerka";
                    case "Ice Monster":
                        return "Ledová příšerka";
                    case "Fire Monster":
                        return "Ohnivá příšera";
                    default:
                        return Name;
                }
            }
        }
        public float XSize = 1.5f;
        public float YSize = 1.5f;
        public float Strength = 0.3f;
        public float Sight = 10f;
        /// <summary>
        /// Held as a squared distance: 35 * 35 = 1225.
        /// </summary>
        public float MaximumFollowDistanceSquared = 35f * 35f;
        public Vector2 CurrentSpeed;
        public DateTime RangedChangeVectorWhen = DateTime.Now;
        /// <summary>
        /// Only the fields listed below are set. XSize keeps 1.5, and YSize becomes XSize times
        /// ysize, so the default ysize of 1 gives 1.5 and 2 gives 3. maxhp and currenthp are
        /// separate, so a monster can start below full health.
        /// </summary>
        public Monster(int id, string name, float x, float y, bool ranged = false, int sight = 35, bool friend = false, Texture2D txt = null, int xp = 18, int maxhp = 2, float currenthp = 2, float ysize = 1f, float strength = 1f, float height = 4f)
        {
            PersonalID = id;
            Name = name;
            XP = xp;
            Location = new Vector2(x, y);
            MaxHP = maxhp;
            HP = currenthp;
            Friendly = friend;
            Ranged = ranged;
            Sight = sight;
            Texture = txt;
            Height = height;
            YSize = XSize * ysize;
            Strength = strength;
        }
    }
    /// <summary>
    /// Holds the vertex and index buffers passed in rather than creating its own. Damage defaults
    /// to 0.2 when no value is given.
    /// </summary>
    class Projectile
    {
        public Vector2 Location = new Vector2(1, 1), Speed = new Vector2(1, 0);
        public float Y;
        public Matrix Transformation;
        public VertexBuffer VB;
        public IndexBuffer IB;
        public float YAngle;
        public bool Enemy;
        public float Damage = .2f;
        public Projectile(Vector2 location, float y, Vector2 speed, VertexBuffer vb, IndexBuffer ib, Matrix tran, float yangle, bool enemy, float dmg = .2f)
        {
            Y = y;
            Location = location;
            Speed = speed;
            Transformation = tran;
            VB = vb;
            IB = ib;
            YAngle = yangle;
            Enemy = enemy;
            Damage = dmg;
        }
    }
    /// <summary>
    /// Text with colour and scale. Y is not set by the constructor and starts at 0.
    /// </summary>
    public class Overhead
    {
        public string Text;
        public Color Color;
        public float Scale;
        public float Y;

        public Overhead(string text, Color clr, float scale)
        {
            Text = text;
            Color = clr;
            Scale = scale;
        }
    }
    static class Program
    {
        /// <summary>
        /// Any exception escaping Run is caught, written with its details and stack trace to a new
        /// temporary file, and that file is opened in notepad.exe. The using block still disposes
        /// the game afterwards.
        /// </summary>
        static void Main(string[] args)
        {
            using (BrothersForever game = new BrothersForever())
            {
                try
                {
                    game.Run();
                }
                catch (Exception exc)
                {
                    string info = "An error has occured. Please send this technical information to bugs@game.example:" + Environment.NewLine + Environment.NewLine + exc.ToString() + Environment.NewLine + Environment.NewLine + exc.StackTrace.ToString();

                    string file = Path.GetTempFileName();
                    File.WriteAllText(file, info);
                    System.Diagnostics.Process.Start("notepad.exe", file);
                }
            }
        }
    }

    /// <summary>
    /// Name, gold and time are kept as ready-made strings, with no parsing or validation.
    /// </summary>
    public class ResultLine
    {
        public string Name;
        public string Gold;
        public string Time;
        public ResultLine(string name, string gold, string time)
        {
            this.Name = name;
            this.Gold = gold;
            this.Time = time;
        }
    }
}
