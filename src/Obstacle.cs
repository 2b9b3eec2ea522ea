/*
 * Everything placed on the map shares ICollidable: a position, a size and the height up to which
 * it blocks, implemented by both tiles and obstacles. Obstacle holds one placed object of any
 * type, with fields for doors, chests, houses and corpses side by side. Its constructor copies the
 * arguments and derives whether the object blocks and what its space offers. Later changes to
 * Type, Inventory, DialoguePerson or the dungeon name do not update those flags.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BrothersForeverNS
{
    /// <summary>
    /// Anything that takes space on the map: walking and projectiles collide with it.
    /// </summary>
    public interface ICollidable
    {
        Vector2 Location { get; }
        Vector2 Size { get; }
        float BlocksUpToHeight { get; }
    }

    /// <summary>
    /// A door, chest, house, corpse or other thing standing on the map.
    /// </summary>
    public class Obstacle : ICollidable
    {
        public int ID;
        public string Name;
        public ObstacleType Type;
        public Vector2 Location { get; set; }
        public Vector2 ClosedLocation;
        public Vector2 Size { get; set; }
        public float Rotation;
        public Texture2D Icon;
        public float BasicAltitude;
        public float ModelYAdditionalTranslation;
        public bool Blocking;
        public float BlocksUpToHeight { get; set; }
        public bool Locked;
        public string LockedExplanation = "";
        public bool Open;
        public bool Opening;
        public bool Closing;
        public float ClosingPhase = 1f;
        public Inventory Inventory;
        public Riddle ChestRiddle;
        public string MonsterName = "";
        public DialoguePerson DialoguePerson;
        public string EnvironmentDungeonEntranceName;
        public bool SpaceOffersDialogue;
        public bool SpaceOffersTrade;
        public bool SpaceOffersDungeon;
        public string TextDocument;
        public VoiceDoc VoiceDocument;

        public Obstacle(int id, string name, ObstacleType type, Vector2 location, Vector2 size, float rotation, Texture2D icon, float blocksUpToHeight,
            string environmentDungeonEntranceName, DialoguePerson dialoguePerson, Inventory inventory = null, string textDocument = "")
        {
            ID = id;
            Name = name;
            Type = type;
            Location = location;
            // ClosedLocation starts equal to Location but is a separate field, so it keeps the
            // first position if Location changes. LoadObstacles picks the obstacle's tile by it.
            ClosedLocation = location;
            Size = size;
            Rotation = rotation;
            Icon = icon;
            BlocksUpToHeight = blocksUpToHeight;
            EnvironmentDungeonEntranceName = environmentDungeonEntranceName;
            DialoguePerson = dialoguePerson;
            Inventory = inventory;
            TextDocument = textDocument;
            // Only corpses let walking pass through. A House with an inventory offers trade, while
            // a chest with one does not. A dungeon is offered for any non-empty entrance name.
            Blocking = type != ObstacleType.Corpse;
            SpaceOffersDialogue = dialoguePerson != null;
            SpaceOffersTrade = type == ObstacleType.House && inventory != null;
            SpaceOffersDungeon = !string.IsNullOrEmpty(environmentDungeonEntranceName);
        }
    }
}
