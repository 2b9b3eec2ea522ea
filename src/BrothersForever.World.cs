/*
 * Builds and fills the game world. LoadStreamstep places one environment's houses, shop and temple
 * on tiles its map file tags. LoadMap turns the environment's tile grid into a Map with corner
 * heights and neighbour lists. LoadAndConstruct3DTerrain meshes that Map into GPU buffers per
 * chunk. LoadObstacles and LoadNPCs make the environment's structures and NPCs the lists in play.
 * LoadMap must run before the terrain mesh and before LoadObstacles, since both read its corner
 * heights and Adjacents. The rest creates monsters, chests and corpses, and handles kills,
 * riddles, looting and one level's door unlock.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace BrothersForeverNS
{
    public partial class BrothersForever : Microsoft.Xna.Framework.Game
    {
        #region Level loading

        public Environ LoadStreamstep(Environ environ)
        {
            ProcessMapFile(environ, @"./Data/Maps/Streamstep.xml");
            // Skipped when environ.LoadedIntoMemory is already true, so the houses and the shop's
            // stock are not added a second time.
            if (!environ.LoadedIntoMemory)
            {
                CreateDialoguePersons();
                // Stock for the shop below: five ammo kits, three health kits, a goldfish and two
                // antique trinkets. Recalc runs once after all items are added, as in
                // CreateNewChest.
                Inventory merchant = new Inventory(1000);
                for (int i = 0; i < 5; i++) merchant.Items.Add(Item.AmmoKit);
                for (int i = 0; i < 3; i++) merchant.Items.Add(Item.HealthKit);
                merchant.Items.Add(Item.Goldfish);
                merchant.Items.Add(Item.AntiqueTrinket(1));
                merchant.Items.Add(Item.AntiqueTrinket(3));
                merchant.Recalc();

                // Obstacle IDs count up from DEFAULT_ENVIRONWISE_OBSTACLEID in the order of the
                // calls below. The town hall gets that value, the goldfisher's house it plus 1,
                // the riddler's plus 2, the shop plus 3, the temple plus 4, and the tagged plain
                // houses plus 5 onward.
                int id = DEFAULT_ENVIRONWISE_OBSTACLEID;
                // Each named building stands on the first tile carrying its tag. The ones given a
                // DialoguePerson offer dialogue through the flag Obstacle's constructor derives
                // from it.
                environ.Structures.Add(CreateHouse(id++, ii("Town Hall", "Radnice"), environ.Tags["TOWNHALL"][0], imgNPC_Townhaller, DialoguePersons["Townhaller"], null, ""));
                environ.Structures.Add(CreateHouse(id++, ii("Goldfisher's house", "Dům rybáře"), environ.Tags["GOLDFISHER"][0], imgNPC_Goldfisher, DialoguePersons["Goldfisher"], null, ""));
                environ.Structures.Add(CreateHouse(id++, ii("Riddler's house", "Dům hádankáře"), environ.Tags["RIDDLER"][0], imgNPC_Riddler, DialoguePersons["Riddler"], null, ""));
                // Passing the merchant inventory to a House makes the Obstacle constructor set
                // SpaceOffersTrade.
                environ.Structures.Add(CreateHouse(id++, ii("Shop", "Obchod"), environ.Tags["SHOP"][0], imgGold, null, merchant, ""));
                // The non-empty dungeon name sets SpaceOffersDungeon. The 6 by 4 size replaces
                // CreateHouse's 6 by 6 after construction, so the constructor never sees it.
                Obstacle temple = CreateHouse(id++, ii("Abandoned Temple", "Opuštěný chrám"), environ.Tags["TEMPLE"][0], imgIconTemple, null, null, "Abandoned Temple");
                temple.Size = new Vector2(6f, 4f);
                environ.Structures.Add(temple);
                // Every tile tagged HOUSE gets a plain house with no person, no stock and no
                // dungeon.
                foreach (Policko p in environ.Tags["HOUSE"])
                {
                    environ.Structures.Add(CreateHouse(id++, ii("House", "Dům"), p, imgIconDoor, null, null, ""));
                }
            }
            return environ;
        }

        private Obstacle CreateHouse(int id, string name, Policko p, Texture2D icon, DialoguePerson person, Inventory inventory, string dungeon)
        {
            // Every house is a 6 by 6 House obstacle, unrotated and blocking up to height 5. It is
            // placed where PolickoToVector2 puts the tile, with no text document.
            return new Obstacle(id, name, ObstacleType.House, PolickoToVector2(p), new Vector2(6f, 6f), 0f, icon, 5f, dungeon, person, inventory, "");
        }

        /// <summary>
        /// Builds the Map of the current environment: tile corners, heights and what stands next to each tile.
        /// </summary>
        public void LoadMap()
        {
            int w = CurrentEnvironment.Width, h = CurrentEnvironment.Height;
            Map = new Map(CurrentEnvironment.Fields, w, h);
            // This first pass resets every tile's derived state. It must finish before the second
            // pass, which reads neighbours' TrueZ that would otherwise still be unset or stale.
            // Clearing the lists keeps a repeated call on the same tiles from adding duplicates.
            foreach (Policko p in Map.Policka)
            {
                p.TrueZ = p.Z;
                // The tile's name becomes its texture's enum name, such as "Grass".
                p.Name = p.TextureID.ToString();
                p.Blocking = false;
                p.Adjacents.Clear();
                p.AdjacentBlockers.Clear();
            }
            // The second pass sets corner heights, then walks the 3 by 3 block around the tile,
            // the tile itself included, clipped at the map edge.
            foreach (Policko p in Map.Policka)
            {
                p.TopLeftZ = CornerZ(p, p.X, p.Y);
                p.TopRightZ = CornerZ(p, p.X + 1, p.Y);
                p.BottomLeftZ = CornerZ(p, p.X, p.Y + 1);
                p.BottomRightZ = CornerZ(p, p.X + 1, p.Y + 1);
                for (int x = p.X - 1; x <= p.X + 1; x++)
                {
                    for (int y = p.Y - 1; y <= p.Y + 1; y++)
                    {
                        if (!Map.Exists(x, y)) continue;
                        Policko n = Map.Policka[x, y];
                        p.Adjacents.Add(n);
                        // A height step of more than 2 blocks. With p at 1 and n at 4, the
                        // difference of 3 puts n among p's AdjacentBlockers. When n's own turn
                        // comes, n is marked Blocking, since p lies more than 2 below it. A step
                        // of exactly 2 blocks neither way.
                        if (n.TrueZ - p.TrueZ > 2f) p.AdjacentBlockers.Add(n);
                        if (p.TrueZ - n.TrueZ > 2f) p.Blocking = true;
                    }
                }
            }
        }

        /// <summary>
        /// Height of a tile's corner: the mean of the tiles meeting there that are close in height to it, so that walls stay upright.
        /// </summary>
        private float CornerZ(Policko p, int cornerX, int cornerY)
        {
            float sum = 0f;
            int count = 0;
            // The corner at (cornerX, cornerY) is shared by the four tiles from cornerX - 1 to
            // cornerX and cornerY - 1 to cornerY. Tiles off the map are skipped.
            for (int x = cornerX - 1; x <= cornerX; x++)
            {
                for (int y = cornerY - 1; y <= cornerY; y++)
                {
                    // A tile counts only if its height is within 2 of p's, the same limit LoadMap
                    // uses for blocking. Example: p at 0 with the others at 0, 1 and 5 gives (0 +
                    // 0 + 1) / 3 = 1/3. The tile at 5 keeps its own corner, leaving a step for the
                    // terrain mesh to wall.
                    if (Map.Exists(x, y) && Math.Abs(Map.Policka[x, y].TrueZ - p.TrueZ) <= 2f)
                    {
                        sum += Map.Policka[x, y].TrueZ;
                        count++;
                    }
                }
            }
            // p's own grid position lies in the 2 by 2 block around each of its corners, and that
            // tile is counted, so the divisor is at least one.
            return sum / count;
        }

        /// <summary>
        /// Reads every tile's corner heights, so LoadMap must have run first.
        /// </summary>
        public void LoadAndConstruct3DTerrain()
        {
            // The map is cut into square chunks of CHUNKSIZE tiles, each with its own vertex and
            // index buffer. The Math.Min bounds clip the last row and column: with a chunk size of
            // 16 and a width of 40, chunks start at x 0, 16 and 32, and the last one covers 32 to
            // 39.
            for (int cx = 0; cx < Map.Width; cx += CHUNKSIZE)
            {
                for (int cy = 0; cy < Map.Height; cy += CHUNKSIZE)
                {
                    List<VertexPositionNormalTexture> vertices = new List<VertexPositionNormalTexture>();
                    List<int> indices = new List<int>();
                    for (int x = cx; x < Math.Min(cx + CHUNKSIZE, Map.Width); x++)
                    {
                        for (int y = cy; y < Math.Min(cy + CHUNKSIZE, Map.Height); y++)
                        {
                            Policko p = Map.Policka[x, y];
                            // Top face of the tile at its four corner heights.
                            AddTerrainQuad(vertices, indices, p.TextureID, TerrainPoint(x, y, p.TopLeftZ), TerrainPoint(x + 1, y, p.TopRightZ), TerrainPoint(x, y + 1, p.BottomLeftZ), TerrainPoint(x + 1, y + 1, p.BottomRightZ));
                            // Only the east and south edges are checked. This way each edge
                            // between two tiles is walled at most once, from the tile on its west
                            // or north side.
                            if (Map.Exists(x + 1, y))
                            {
                                Policko n = Map.Policka[x + 1, y];
                                // The corners on a shared edge differ where CornerZ kept the two
                                // tiles apart. The wall spans from the higher to the lower corner
                                // at each end of the edge, and uses the texture of the tile with
                                // the greater TrueZ.
                                if (p.TopRightZ != n.TopLeftZ || p.BottomRightZ != n.BottomLeftZ)
                                    AddTerrainStep(vertices, indices, n.TrueZ > p.TrueZ ? n.TextureID : p.TextureID, TerrainPoint(x + 1, y, Math.Max(p.TopRightZ, n.TopLeftZ)), TerrainPoint(x + 1, y + 1, Math.Max(p.BottomRightZ, n.BottomLeftZ)), TerrainPoint(x + 1, y, Math.Min(p.TopRightZ, n.TopLeftZ)), TerrainPoint(x + 1, y + 1, Math.Min(p.BottomRightZ, n.BottomLeftZ)));
                            }
                            if (Map.Exists(x, y + 1))
                            {
                                Policko n = Map.Policka[x, y + 1];
                                // Same check for the south edge, between this tile's bottom
                                // corners and the top corners of the tile below.
                                if (p.BottomLeftZ != n.TopLeftZ || p.BottomRightZ != n.TopRightZ)
                                    AddTerrainStep(vertices, indices, n.TrueZ > p.TrueZ ? n.TextureID : p.TextureID, TerrainPoint(x, y + 1, Math.Max(p.BottomLeftZ, n.TopLeftZ)), TerrainPoint(x + 1, y + 1, Math.Max(p.BottomRightZ, n.TopRightZ)), TerrainPoint(x, y + 1, Math.Min(p.BottomLeftZ, n.TopLeftZ)), TerrainPoint(x + 1, y + 1, Math.Min(p.BottomRightZ, n.TopRightZ)));
                            }
                            // Indoors, every tile lower than the ceiling level gets a Darkwood
                            // ceiling quad. Its corners are mirrored against the floor's so the
                            // computed normal points down: the floor gives cross((1,0,1),(1,0,-1))
                            // = (0,2,0), the ceiling gives cross((-1,0,1),(-1,0,-1)) = (0,-2,0),
                            // in tile units.
                            if (CurrentEnvironment.Indoors && p.TrueZ < CurrentEnvironment.CeilingLevel)
                            {
                                float c = CurrentEnvironment.CeilingLevel;
                                AddTerrainQuad(vertices, indices, TextureID.Darkwood, TerrainPoint(x + 1, y, c), TerrainPoint(x, y, c), TerrainPoint(x + 1, y + 1, c), TerrainPoint(x, y + 1, c));
                            }
                        }
                    }
                    // The 32-bit indices mean a chunk is not held to 65,536 vertices. The
                    // primitive count is the index count divided by 3, because each quad adds two
                    // triangles of three indices each.
                    VertexBuffer vb = new VertexBuffer(GraphicsDevice, typeof(VertexPositionNormalTexture), vertices.Count, BufferUsage.WriteOnly);
                    vb.SetData(vertices.ToArray());
                    IndexBuffer ib = new IndexBuffer(GraphicsDevice, IndexElementSize.ThirtyTwoBits, indices.Count, BufferUsage.WriteOnly);
                    ib.SetData(indices.ToArray());
                    CurrentEnvironment.Chunks.Add(new Masschunk(vb, ib, Matrix.Identity, vertices.Count, indices.Count / 3));
                }
            }
        }

        private Vector3 TerrainPoint(int x, int y, float z)
        {
            // Grid x and y become world X and Z, and height becomes world Y, all scaled by
            // TILESIZE3D. So (2, 3, 1.5) maps to (2, 1.5, 3) times TILESIZE3D.
            return new Vector3(x * TILESIZE3D, z * TILESIZE3D, y * TILESIZE3D);
        }

        /// <summary>
        /// A quad given by its corners (top left, top right, bottom left, bottom right as seen from its front side).
        /// </summary>
        private void AddTerrainQuad(List<VertexPositionNormalTexture> vertices, List<int> indices, TextureID texture, Vector3 a, Vector3 b, Vector3 c, Vector3 d)
        {
            // The normal is the cross product of the two diagonals, d - a and b - c, so reversing
            // the corner order flips the side it points to. AddTerrainStep and the indoor ceiling
            // rely on that.
            Vector3 normal = Vector3.Normalize(Vector3.Cross(d - a, b - c));
            int first = vertices.Count;
            // Each corner passes its 0 to 1 texture coordinate, together with the tile's texture,
            // to Vector2_3D_FromTextureID.
            vertices.Add(new VertexPositionNormalTexture(a, normal, Vector2_3D_FromTextureID(texture, new Vector2(0, 0))));
            vertices.Add(new VertexPositionNormalTexture(b, normal, Vector2_3D_FromTextureID(texture, new Vector2(1, 0))));
            vertices.Add(new VertexPositionNormalTexture(c, normal, Vector2_3D_FromTextureID(texture, new Vector2(0, 1))));
            vertices.Add(new VertexPositionNormalTexture(d, normal, Vector2_3D_FromTextureID(texture, new Vector2(1, 1))));
            // Two triangles, a-b-c and b-d-c, share the b-c diagonal.
            indices.AddRange(new int[] { first, first + 1, first + 2, first + 1, first + 3, first + 2 });
        }

        /// <summary>
        /// An upright face where the ground steps, seen from both sides.
        /// </summary>
        private void AddTerrainStep(List<VertexPositionNormalTexture> vertices, List<int> indices, TextureID texture, Vector3 topA, Vector3 topB, Vector3 bottomA, Vector3 bottomB)
        {
            AddTerrainQuad(vertices, indices, texture, topA, topB, bottomA, bottomB);
            // This quad swaps both corner pairs, so its normal is the first quad's reversed and
            // the wall has a front face on each side.
            AddTerrainQuad(vertices, indices, texture, topB, topA, bottomB, bottomA);
        }

        /// <summary>
        /// The environment's structures are the obstacles in play.
        /// </summary>
        public void LoadObstacles()
        {
            // Obstacles and CurrentEnvironment.Structures now name the same list, so corpses added
            // by EnemyKilled stay with the environment.
            Obstacles = CurrentEnvironment.Structures;
            foreach (Obstacle o in Obstacles)
            {
                // The closed location, truncated to whole tiles, picks the tile. Its Adjacents
                // come from LoadMap.
                int x = (int)o.ClosedLocation.X, y = (int)o.ClosedLocation.Y;
                if (Map.Exists(x, y))
                {
                    // BasicAltitude becomes the lowest height in that tile's 3 by 3 neighbourhood,
                    // so tiles at 2, 3 and 4 give 2. An obstacle off the map keeps the altitude it
                    // already had.
                    o.BasicAltitude = float.MaxValue;
                    foreach (ICollidable n in Map.Policka[x, y].Adjacents)
                        o.BasicAltitude = Math.Min(o.BasicAltitude, n.BlocksUpToHeight);
                }
            }
        }

        /// <summary>
        /// The environment's NPCs are the monsters in play.
        /// </summary>
        public void LoadNPCs()
        {
            // Monsters and CurrentEnvironment.NPCs now name the same list, so EnemyKilled's
            // removal also takes the monster out of the environment.
            Monsters = CurrentEnvironment.NPCs;
        }

        #endregion

        #region Monsters, chests, corpses

        public Monster CreateNewMonster(int id, float x, float y, string type, float hp, bool alert = false)
        {
            Monster m;
            // Only "Ice Monster" and "Fire Monster" are matched. Any other string, null included,
            // yields a monster named "Green Monster" with the green texture.
            switch (type)
            {
                case "Ice Monster":
                    m = new Monster(id, type, x, y, true, 20, false, GetTextureByMonsterName(type), 25, 5, 5, 1f, 0.3f, 4f);
                    break;
                case "Fire Monster":
                    m = new Monster(id, type, x, y, true, 25, false, GetTextureByMonsterName(type), 40, 8, 8, 1.2f, 0.6f, 4f);
                    break;
                default:
                    m = new Monster(id, "Green Monster", x, y, false, 15, false, GetTextureByMonsterName(type), 18, 4, 4, 1f, 0.15f, 4f);
                    break;
            }
            // A negative hp keeps the constructor's default HP; zero or more overrides it.
            if (hp >= 0f)
                m.HP = hp;
            m.Alert = alert;
            return m;
        }

        public Texture2D GetTextureByMonsterName(string name)
        {
            // Unknown names fall back to the green texture, matching CreateNewMonster's default
            // case.
            switch (name)
            {
                case "Ice Monster": return imgMonsterIce;
                case "Fire Monster": return imgMonsterFire;
                default: return imgMonsterGreen;
            }
        }

        /// <summary>
        /// A chest two tiles long; riddleIndex -1 for none; content null for some gold and an item of its own.
        /// </summary>
        public Obstacle CreateNewChest(int id, Policko p, bool horizontal, int riddleIndex, Inventory content, bool locked)
        {
            // Without given content, the chest gets a new inventory sized from rgen plus one
            // antique trinket, recalculated once filled.
            if (content == null)
            {
                content = new Inventory(50 + rgen.Next(0, 100));
                content.Items.Add(Item.AntiqueTrinket(rgen.Next(1, 4)));
                content.Recalc();
            }
            // Horizontal chests are 2 by 1 and unrotated; vertical ones are 1 by 2 and rotated a
            // quarter turn. Chests block up to height 1 and never offer trade, since that flag is
            // for houses only.
            Obstacle chest = new Obstacle(id, ii("Chest", "Truhla"), ObstacleType.Chest, PolickoToVector2(p), horizontal ? new Vector2(2f, 1f) : new Vector2(1f, 2f),
                horizontal ? 0f : (float)Math.PI / 2f, textureCrate, 1f, "", null, content, "");
            // riddleIndex is a position in Riddles, so LoadAllRiddles must have filled the list
            // and the index must be below its count.
            chest.ChestRiddle = riddleIndex == -1 ? null : Riddles[riddleIndex];
            chest.Locked = locked;
            return chest;
        }

        public Obstacle LayCorpse(Monster monster, Inventory content)
        {
            // Corpses get ID -1, a 1 by 1 size, the monster's texture and block height 0. The
            // Corpse type makes the constructor mark them non-blocking.
            Obstacle corpse = new Obstacle(-1, monster.DisplayName, ObstacleType.Corpse, monster.Location, Vector2.One, 0f, monster.Texture, 0f, "", null, content, "");
            corpse.MonsterName = monster.Name;
            // The corpse rests at the altitude the monster had.
            corpse.BasicAltitude = monster.BasicAltitude;
            return corpse;
        }

        public void EnemyKilled(Monster monster)
        {
            // Removing from Monsters also removes the monster from the environment's NPCs. Its
            // PersonalID is then recorded in DeadMonsters.
            Monsters.Remove(monster);
            CurrentEnvironment.DeadMonsters.Add(monster.PersonalID);
            // Clears the player's target when it was this monster, so nothing keeps pointing at a
            // removed monster.
            if (InFrontOfCreature == monster)
                InFrontOfCreature = null;
            Player.XP += monster.XP;
            PlaySFX(soundEnemyDown);
            // For a DisplayName of Ice Monster and 25 XP, the floating text reads "Ice Monster
            // killed: +25 XP".
            Overhead(ii(monster.DisplayName + " killed: +" + monster.XP + " XP", monster.DisplayName + " zabita: +" + monster.XP + " XP"), Color.Orange);
            // The corpse holds a new inventory sized from rgen. It joins Obstacles, and with it
            // the environment's structures.
            Obstacles.Add(LayCorpse(monster, new Inventory(5 + rgen.Next(0, 20))));
        }

        public void LoadAllRiddles()
        {
            // Clearing first lets a later call refill the list without duplicates. Each riddle's
            // ID equals its position in the list, which CreateNewChest indexes by.
            Riddles.Clear();
            // The right answer counts from 1. Here 2 is "A towel", Answers[1]; the next riddle's 3
            // is "A piano", Answers[2].
            Riddles.Add(new Riddle(0, ii("What gets wetter the more it dries?", "Co je tím mokřejší, čím víc suší?"), 2,
                ii("A stone", "Kámen"), ii("A towel", "Ručník"), ii("The sun", "Slunce"), ii("A fish", "Ryba")));
            Riddles.Add(new Riddle(1, ii("What has keys but cannot open locks?", "Co má klávesy, ale neodemkne zámek?"), 3,
                ii("A door", "Dveře"), ii("A map", "Mapa"), ii("A piano", "Klavír"), ii("A river", "Řeka")));
        }

        public void OpenRiddleDialogue(Riddle riddle, Obstacle chest)
        {
            // The chest and question are kept in fields, since the popup itself is given no chest.
            CurrentChest = chest;
            RiddleQuestion = riddle.Question;
            // Needs at least four answers. Buttons 1 to 4 show Answers[0] to Answers[3], the
            // numbering RightAnswer uses.
            NewPopup(new Popup(PopupType.Riddle, riddle.Question, "RIDDLE", riddle.Answers[0], riddle.Answers[1], riddle.Answers[2], riddle.Answers[3]));
        }

        /// <summary>
        /// Gives the chest's content to the player and leaves it empty.
        /// </summary>
        public void LootChest(Obstacle chest)
        {
            // Gold is granted only when positive, and every item goes through GrantPlayerItem.
            if (chest.Inventory.Gold > 0)
                GrantPlayerGold(chest.Inventory.Gold);
            foreach (Item item in chest.Inventory.Items)
                GrantPlayerItem(item);
            // The chest stays on the map, unlocked, with an empty inventory, so looting it again
            // gives nothing.
            chest.Inventory = new Inventory(0);
            chest.Locked = false;
            // The voice line plays only at Some_Level2 or All_Level3, which come after None_Level1
            // in the enum. A random index picks the line.
            if (globalSettings.HlaskyFrequency > HlaskyFrequencies.None_Level1)
                PlayUnimportantSoundIfNoCurrent(voicebankChestOpen[rgen.Next(0, voicebankChestOpen.Count)]);
        }

        public void S0_CheckDoorUnlock()
        {
            string notebook, recording, ammotaken;
            // TryGetValue leaves a missing variable null, and null never equals "1".
            CurrentLevel.Variables.TryGetValue("NOTEBOOK", out notebook);
            CurrentLevel.Variables.TryGetValue("RECORDING", out recording);
            CurrentLevel.Variables.TryGetValue("AMMOTAKEN", out ammotaken);
            // All three level variables must be "1". Then every locked door in play is unlocked,
            // and other obstacles are left as they are.
            if (notebook == "1" && recording == "1" && ammotaken == "1")
            {
                foreach (Obstacle o in Obstacles)
                {
                    if (o.Type == ObstacleType.Door && o.Locked)
                        Unlock(o);
                }
            }
        }

        #endregion
    }
}
