/*
 * A tile grid. Policko is one tile, holding its integer map height and the float TrueZ, plus four
 * corner heights and neighbour lists that LoadMap derives. Map wraps the two-dimensional array
 * with its size and a bounds check.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace BrothersForeverNS
{
    /// <summary>
    /// One tile of a map.
    /// </summary>
    public class Policko : ICollidable
    {
        public int X, Y, Z;
        public TextureID TextureID;
        public string Name = "";
        public float TrueZ;
        public float TopLeftZ, TopRightZ, BottomLeftZ, BottomRightZ;
        public bool Blocking;
        /// <summary>Tiles around this one, for projectiles.</summary>
        public List<ICollidable> Adjacents = new List<ICollidable>();
        /// <summary>Tiles around this one that are too high to step on, for walking.</summary>
        public List<ICollidable> AdjacentBlockers = new List<ICollidable>();

        public Policko(int x, int y, TextureID textureID, int z)
        {
            X = x;
            Y = y;
            TextureID = textureID;
            Z = z;
        }

        /// <summary>
        /// As an ICollidable, a tile is a unit square at its grid position, solid up to TrueZ.
        /// </summary>
        public Vector2 Location { get { return new Vector2(X, Y); } }
        public Vector2 Size { get { return Vector2.One; } }
        public float BlocksUpToHeight { get { return TrueZ; } }
    }

    public class Map
    {
        public Policko[,] Policka;
        public int Width, Height;

        public Map(Policko[,] policka, int width, int height)
        {
            Policka = policka;
            Width = width;
            Height = height;
        }

        public bool Exists(int x, int y)
        {
            // Only the coordinates are checked, against Width and Height rather than the array's
            // own bounds.
            return x >= 0 && y >= 0 && x < Width && y < Height;
        }
    }
}
