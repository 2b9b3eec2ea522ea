/*
 * Supports gameplay in the main game class: it tests movement and shots against map fields and
 * obstacles, opens popups for menus and buildings, and copies game state to and from a save file.
 * It also draws inventory lists, applies item effects, builds environments from XML map files,
 * maps texture IDs to atlas areas and shows rising overhead messages. ProcessMapFile fills an
 * environment's Fields, Tags, NPCs and Structures, and IsBlocked later reads the map's Policka and
 * the Obstacles list. High scores run in the background: InitiateVictory stores inputs under
 * MutexInternet and starts a thread on GetHighScore. That thread writes ResponseHighScore, which
 * InternetParseResponse reads under the same lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Xml;
using System.Net;

namespace BrothersForeverNS
{
	public partial class BrothersForever : Game
	{
		private void PeriodicLevelUpdates()
		{
			// Lighting on the shared effect is on only at VIDEOLEVEL_HIGH. Every other level
			// switches it off each time this runs.
			if (globalSettings.VideoLevel == VIDEOLEVEL_HIGH)
			{
				effect.LightingEnabled = true;
			}
			else
			{
				effect.LightingEnabled = false;
			}
		}
		private void TogglePlayerMenu()
		{
			// If the open popup is already the player menu, it is closed. Otherwise a new player
			// menu opens, so repeated calls alternate.
			if (ActivePopup != null && ActivePopup.Type == PopupType.PlayerMenu)
			{
				CancelActivePopup();
			}
			else
			{
				this.NewPopup(Popup.CreatePlayerMenu());
			}
			// Runs after both branches, so the mouse and rotation reset whether the menu was
			// opened or closed.
			this.ResetMouseToCenterAndNoRotation();
		}
		private void AlertNearbies(Monster m)
		{
			// Spreads alertness in chains: each monster within 4 units of m (squared distance 16)
			// turns alert and then alerts its own neighbours. Example: monsters at x = 0, 3 and 6
			// all turn alert from the one at 0, though the last is 6 away from it.
			foreach (Monster pm in Monsters)
			{
				if (!pm.Alert)
				{
					if ((pm.Location - m.Location).LengthSquared() <= 16.0f)
					{
						// The flag is set before the recursive call, and alert monsters are
						// skipped. So each monster recurses at most once and the chain ends.
						pm.Alert = true;
						this.AlertNearbies(pm);
					}
				}
			}
		}
		private bool IsInAgent(Vector2 position, float y, Agent agent)
		{
			// Horizontal reach is 0.5 (squared 0.25). Vertically the agent's span is widened by
			// 0.5 on both sides. Example: BasicAltitude 1 and Height 2 accept y from 0.5 to 3.5.
			if ((position - agent.Location).LengthSquared() <= 0.25f)
			{
                if (y >= agent.BasicAltitude - 0.5f && y <= agent.BasicAltitude + agent.Height + 0.5f)
				{
					return true;
				} else return false;
			} else return false;
		}

		private bool IsBlocked(Vector2 target, bool limited = false, bool isProjectile = false , float atheight = 0f, Vector2? currentloc = null)
		{
			// Checks run in a fixed order. A target off the map is blocked. For non-projectiles, a
			// climb of more than 2 is blocked. Then the target is tested against the field's
			// collidables plus every blocking obstacle. Last, the field's name is checked.
			List<ICollidable> relevants = new List<ICollidable>();
			int tix = (int)target.X;
			int tiy = (int)target.Y;
			if (this.Map.Exists(tix, tiy) == false)
			{
				return true;
			}
			if (isProjectile)
			{
				// Projectiles test against the target field's Adjacents list, walkers against its
				// AdjacentBlockers list.
				relevants.AddRange(this.Map.Policka[tix, tiy].Adjacents);
			}
			else
			{
				if (currentloc != null)
				{
					Vector2 current = currentloc.Value;
					int cix = (int)current.X;
					int ciy = (int)current.Y;
					// If currentloc lies off the map, no climb check happens. An "ERR" overhead is
					// shown and the other checks still run.
					if (this.Map.Exists(cix, ciy))
					{
						// Only upward steps count. Example: target TrueZ 5 from current TrueZ 2
						// gives a climb of 3, which is blocked. Walking down gives a negative
						// climb and passes this check.
						float climb = this.Map.Policka[tix, tiy].TrueZ - this.Map.Policka[cix, ciy].TrueZ;
						if (climb > 2.0f) return true;
					}
					else this.Overhead("ERR", Color.Yellow);
				}
				relevants.AddRange(this.Map.Policka[tix, tiy].AdjacentBlockers);
			}
			// Blocking obstacles from the Obstacles list are added for walkers and projectiles
			// alike, on top of the field's own lists.
			foreach (Obstacle o in Obstacles)
			{
				if (o.Blocking)
				{
					relevants.Add(o);
				}
			}
			// Every collidable's rectangle is grown by lsize on all sides, and limited swaps in
			// LIMITED_BOUNDING_SIZE. Example: an obstacle at (10,10) of size (4,1) with lsize 0.3
			// catches x in (9.7, 14.3] and y in (9.7, 11.3].
			float lsize = this.BOUNDING_SIZE;
			if (limited) lsize = this.LIMITED_BOUNDING_SIZE;
			foreach (ICollidable o in relevants)
			{
				if (this.IsInRectangle(target.X, target.Y, o.Location.X - lsize, o.Location.Y - lsize, o.Size.X + 2 * lsize, o.Size.Y + 2 * lsize))
				{
					// A projectile passes a collidable when atheight is at or above
					// BlocksUpToHeight. A walker is stopped by any overlap.
					if (isProjectile)
					{
						if (atheight < o.BlocksUpToHeight)
						{
							return true;
						}
					}
					else
					{
						return true;
					}
				}
			}
			if (this.Map.Policka[tix,tiy].Name == "")
			{
				return true;
			}
			else return false;
		}
		

		public bool IsInRectangle(float x, float y, float rx, float ry, float rw, float rh)
		{
			// The low edges are exclusive and the high edges inclusive. Example: rx 2 and rw 3
			// reject x = 2 but accept x = 5.
			return (x > rx && y > ry && x <= rx + rw && y <= ry + rh);
		}

		
		private void Update3D()
		{
			// -1 marks that no level has been recorded yet. The first call only stores the current
			// level and leaves the water timer alone.
			if (this.OLDVIDEOLEVEL == -1)
			{
				OLDVIDEOLEVEL = globalSettings.VideoLevel;
			}
			if(globalSettings.VideoLevel != OLDVIDEOLEVEL)
			{
				OLDVIDEOLEVEL = globalSettings.VideoLevel;
				// On a video level change, NextWaterChange moves 0.1 s into the past, so the time
				// is already reached.
				this.NextWaterChange  = DateTime.Now.AddSeconds(-0.1f);
				
			}
		}

		private bool clicked(Keys keys)
		{
			// True only on the frame a key is released: down in the previous state and up in the
			// current one. Holding a key reports nothing until it is let go.
			return newKs.IsKeyUp(keys) && oldKs.IsKeyDown(keys);
		}


		public void InteractWithBuilding(Obstacle o)
		{
			// All three offers share the same guard. The dialogue branch sets CurrentDialogue, so
			// in that same call the trade and dungeon guards fail.
			if (o.SpaceOffersDialogue && this.CurrentDialogue == null && !this.TradingWindowOpen)
			{
				// The speaker's ActiveDialogue index picks which of its dialogues starts.
				this.CurrentDialogue = o.DialoguePerson.Dialogues[o.DialoguePerson.ActiveDialogue];
				this.CurrentDialoguer = o.DialoguePerson;
				SendToQueue(CurrentDialogue);
				NewPopup(new Popup(PopupType.Dialogue, o.DialoguePerson));
			}
			if (o.SpaceOffersTrade && this.CurrentDialogue == null && !this.TradingWindowOpen)
			{
				NewPopup(new Popup(PopupType.Trade, o.Name, o.Inventory));
			}
			if (o.SpaceOffersDungeon && this.CurrentDialogue == null && !this.TradingWindowOpen)
			{
				Environ dungeon = Environs[Environ.FromString(o.EnvironmentDungeonEntranceName)];
				// The confirm popup carries "ENTER" and the raw dungeon name as its payload. The
				// shown text uses the dungeon's genitive display name.
				NewPopup(new Popup(PopupType.Confirm, ii("Do you wish to enter ", "Přejete si přejít do ") + dungeon.DisplayNameGenitive + "?", dungeon.Icon, "ENTER", o.EnvironmentDungeonEntranceName, ii("Enter ", "Přejít do ") + dungeon.DisplayNameGenitive, "Ne"));
			}
		}

		#region save/load

		/// <summary>
		/// Gathers the current game's info into the save file class, so that it is serializeable.
		/// </summary>
		public void GatherIntoSavefile(Savefile file)
		{
			//player
			file.CharacterAmmo = Player.Ammo;
			file.CharacterEquippedWeaponID = Player.equippedWeaponID;
			file.CharacterHP = Player.HP;
			file.CharacterNewLevelXp = Player.NewLevelXP;
			file.CharacterXp = Player.XP;
			file.CharacterMaxHP = Player.MaxHP;
			file.CharacterLocation = Player.Location;
			file.CharacterRotation = Player.Rotation;
			file.CharacterYAngle = Player.YAngle;
			file.CharacterLevel = Player.Level;

			//env
			file.CurrentEnvironment = CurrentEnvironment.Name;

			// The save's name joins the current local time with the player's level.
			file.Name = DateTime.Now.ToString() + " (" + ii("level", "úroveň") + " " + Player.Level + ")";

			//points for spending
			file.GrowthPoints = Player.GrowthPoints;


			//save quests
			file.Quests.Clear();
			// Each quest is saved as ID, completion flag and phase only. ApplySavefileToReality
			// rebuilds its name and instruction from the ID and phase.
			foreach (Quest q in Player.Quests)
			{
				Savedquest ssq = new Savedquest(q.ID, q.Completed, q.Phase);
				file.Quests.Add(ssq);
			}

			//inventory
			file.Inventory = SavedInventoryFromInventory(Player.Inventory);

			// The collections are cleared before filling, so gathering again into the same
			// Savefile does not duplicate entries.
			file.OneTimes.Clear();
			foreach (string s in Player.Onetimes)
			{
				file.OneTimes.Add(s);
			}

			file.Skills.Clear();

			foreach (KeyValuePair<Skill, int> pair in Player.SkillLevels)
			{
				file.Skills.Add(pair.Key, pair.Value);
			}

			file.ActiveMonsters.Clear();
			file.DeadInactiveMonsters.Clear();
			file.Obstacles.Clear();

			// If CurrentSaveFile is null, every environment takes the live path below, including
			// ones never loaded.
			foreach (Environ env in Environs)
			{
				// an environment not entered since the load keeps what the loaded save holds for it
				if (!env.LoadedIntoMemory && CurrentSaveFile != null)
				{
					file.Obstacles.AddRange(CurrentSaveFile.Obstacles.FindAll(so => so.Environment == env.Name));
					file.DeadInactiveMonsters.AddRange(CurrentSaveFile.DeadInactiveMonsters.FindAll(sm => sm.Environment == env.Name));
					continue;
				}

				//obstacles
				foreach (Obstacle o in env.Structures)
				{
					// The chest riddle is saved as its ID, or -1 when the obstacle has none.
					Savedobstacle so = new Savedobstacle(o.ID, env.Name, o.Locked, o.Open, this.SavedInventoryFromInventory(o.Inventory), o.ChestRiddle == null ? -1 : o.ChestRiddle.ID, o.Location, o.MonsterName);
					file.Obstacles.Add(so);
				}


				//monsters
				foreach (int m in env.DeadMonsters)
				{
					file.DeadInactiveMonsters.Add(new Savedmonsterdeath(m, env.Name));
				}
				// For environments other than the current one, living monsters are not saved at
				// all; only the IDs of their dead are.
				foreach (Monster m in env.NPCs)
				{
					// the active monsters are restored into the saved environment only
					if (env == CurrentEnvironment)
						file.ActiveMonsters.Add(new Savedmonster(m.PersonalID, m.Name, m.HP, m.Location, m.Alert));
				}
			}
		}


		public Savedinventory SavedInventoryFromInventory(Inventory i)
		{
			// Null maps to null. Each item is saved only by its Name, so a stack of three
			// identical items gives three equal names.
			if (i == null)
			{
				return null;
			}
			else
			{
				Savedinventory si = new Savedinventory();
				si.Gold = i.Gold;
				foreach (Item item in i.Items)
				{
					si.Items.Add(item.Name);
				}
				return si;
			}
		}

		public Inventory InventoryFromSavedInventory(Savedinventory si)
		{
			Inventory i;
			// Null returns null before Recalc is reached. Otherwise each saved name is rebuilt
			// into a new Item and the totals are recalculated.
			if (si == null)
			{
				return null;
			}
			else
			{
				i = new Inventory(si.Gold);
				foreach (string item in si.Items)
				{
					i.Items.Add(new Item(item));
				}
			}
			i.Recalc();
			return i;
		}

		/// <summary>
		/// Quests and Onetimes are added to whatever the player already holds, while SkillLevels is
		/// cleared first. Environments, obstacles and monsters are not restored here.
		/// </summary>
		public void ApplySavefileToReality(Savefile file)
		{
			//player
			Player.Ammo = file.CharacterAmmo;
			Player.equippedWeaponID = file.CharacterEquippedWeaponID;
			Player.HP = file.CharacterHP;
			Player.NewLevelXP = file.CharacterNewLevelXp;
			Player.XP = file.CharacterXp;
			Player.MaxHP = file.CharacterMaxHP;
			Player.Location = file.CharacterLocation;
			Player.Rotation = file.CharacterRotation;
			Player.YAngle = file.CharacterYAngle;
			Player.Level = file.CharacterLevel;

			//points for spending
			Player.GrowthPoints = file.GrowthPoints;


			Quest q;
			foreach (Savedquest ssq in file.Quests)
			{
				q = new Quest(ssq.QuestID, GetQuestName(ssq.QuestID), ssq.QuestPhase, ssq.QuestCompleted);
				q.Instruction = GetQuestInstruction(ssq.QuestID, ssq.QuestPhase);
				Player.Quests.Add(q);
			}



			Player.SkillLevels.Clear();
			foreach (KeyValuePair<Skill, int> pair in file.Skills)
			{
				Player.SkillLevels.Add(pair.Key, pair.Value);
			}

			foreach (string s in file.OneTimes)
			{
				Player.Onetimes.Add(s);
			}


			//inventory
			Player.Inventory = InventoryFromSavedInventory(file.Inventory);
		}
		#endregion
		public void LootBody(Inventory inv)
		{
			// Only gold moves to the player, and the body's own Gold value is left as it was.
			// Items in inv are not transferred.
			int gold = inv.Gold;
			Player.Gold += inv.Gold;
			this.Overhead("+ " + gold, Color.Yellow);
		}

		public void GrantPlayerItem(Item i)
		{
			// The item is shown with its cost and the totals are recalculated. A Silver Chalice
			// moves the CHALICE quest forward only when that quest exists and is at phase 1.
			Player.Inventory.Items.Add(i);
			this.Overhead(i.DisplayName + " (" + i.Cost + ")", Color.Yellow);
			RecalculateInventory();
			if (i.Name == "Silver Chalice")
			{
				Quest q = Player.GetQuest("CHALICE");
				if (q != null)
				{
					if (q.Phase == 1)
					{
						QuestAdvancePhase("CHALICE");
					}
				}
			}
		}
		void RecalculateInventory()
		{
			Player.Inventory.Recalc();
		}

		void ConsumeItem(Item item)
		{
			// An ammo kit adds 40 ammo and a health kit refills HP to MaxHP, each with its own
			// sound. Any other item does nothing. No item is removed from the inventory here.
			if (item.Name == Item.AmmoKit.Name)
			{
				Player.Ammo += 40;
				PlaySFX(this.soundAmmo, 1.0f);
			}
			else
			{
				if (item.Name == Item.HealthKit.Name)
				{
					Player.HP = Player.MaxHP;
					PlaySFX(this.soundClick, 1.0f);
				}
			}
		}

		public void DrawInventory(Rectangle rectTarget, Rectangle rectDetail, Inventory inventory, bool isMerchants, bool iAmSelling, int palfa)
		{
			
			// palfa is the alpha of all three colours, so the whole list fades together.
			Color colW = Color.FromNonPremultiplied(255,255,255, palfa);
			Color colB = Color.FromNonPremultiplied(0,0,0, palfa);
			Color colG = Color.FromNonPremultiplied(150, 150, 150, palfa);
			this.DrawRectangle(rectTarget, colB);
			int YPos = rectTarget.Y;
			// Each ItemNum gets a 30-pixel row stacked down from rectTarget.Y. Rows are not
			// limited to rectTarget's height.
			foreach (ItemNum n in inventory.ItemNums)
			{
				Rectangle rect = new Rectangle(rectTarget.X, YPos, rectTarget.Width, 30);
				Rectangle textRect = new Rectangle(rect.X + 30, rect.Y, rect.Width - 30, rect.Height);
				Texture2D target = this.Texture2DFromTexture2DID(n.Item.Icon);
				if (this.IsMouseOver(rect))
				{
					// The hovered row becomes the shared selection, which other code can act on.
					// Nothing here clears the selection when no row is hovered.
					selectedItemNum = n;
					selectedInventory = inventory;
					this.FillRectangle(rect,  colG);
                    spriteBatch.Draw(target, new Rectangle(rectDetail.X, rectDetail.Y, 128, 128), colW);
					this.DrawStringSimplified(n.Item.DisplayName.ToUpper() + 
						((!iAmSelling && !isMerchants && n.Item.Consumable) ? ii(" (Left-click to consume this item.)", " (Klikněte pro použití předmětu.)") : "") +
						(n.Item.QuestItem ? ii(" (Quest Item.)", " (Úkolový předmět.)") : "") + 
						ii(": Costs ", ": Stojí ") + n.Item.Cost + ii(" g", " zl") + ". " + 
						n.Item.Description, new Rectangle(rectDetail.X + 132, rectDetail.Y, rectDetail.Width - 132, rectDetail.Height),
						colB, this.fontMedium, TextAlignment.TopLeft);
				}
				spriteBatch.Draw(target, new Rectangle(rect.X + 2, rect.Y + 2, 30 - 4, 30 - 4), colW);
				string s = n.Count + "x " + n.Item.DisplayName;
				// Merchant stock shows Cost times MERCHANT_SELL_FOR_PRICE_TIMES, and selling shows
				// Cost times MERCHANT_BUY_FOR_PRICE_TIMES, both truncated. Example: Cost 15 with a
				// factor of 1.5 shows 22.
				if (isMerchants)
				{
					s = ii("(", "(") + (int)(n.Item.Cost * this.MERCHANT_SELL_FOR_PRICE_TIMES) + ii("g) ", " zl) ") + s;
				}
				if (iAmSelling)
				{
					s = ii("(", "(") + (int)(n.Item.Cost * this.MERCHANT_BUY_FOR_PRICE_TIMES) + ii("g) ", " zl) ") + s;
				}
				this.DrawStringSimplified(s, textRect, colB, this.fontMedium, TextAlignment.Left);
				this.DrawRectangle(rect, colB);
				YPos += 30;
			}
		}

		public void ProcessMapFile(Environ environ, string file)
		{
			// mids counts every field that names a monster, in document order, and that count is
			// the monster's ID. It rises even for dead monsters, so the IDs stored in DeadMonsters
			// stay valid across loads.
			int mids = 0;
			int obstids = 0;
			XmlReader r = XmlReader.Create(file);
			while(r.Read())
			{
				if (r.NodeType == XmlNodeType.Element)
				{
					// The Map element must come before any Policko, because it allocates Fields
					// and fills them with Grass at Z 0.
					if (r.Name == "Map")
					{
						environ.Width = int.Parse(r.GetAttribute("width"));
						environ.Height = int.Parse(r.GetAttribute("height"));
						environ.Indoors = r.GetAttribute("indoors") == "true";
						environ.CeilingLevel = int.Parse(r.GetAttribute("ceilinglevel"));
						environ.Fields = new Policko[environ.Width, environ.Height];
						for (int x = 0; x < environ.Width; x++)
						{
							for (int y = 0; y < environ.Height; y++)
							{
								environ.Fields[x, y] = new Policko(x, y, TextureID.Grass, 0);
							}
						}
					}
					if (r.Name == "Policko")
					{
						int x = int.Parse(r.GetAttribute("x"));
						int y = int.Parse(r.GetAttribute("y"));
						int z = int.Parse(r.GetAttribute("Z"));
						string tag = r.GetAttribute("tag");
						string monster = r.GetAttribute("monster");
						TextureID texture = this.TextureIDFromString(r.GetAttribute("texture"));
		
						environ.Fields[x, y].Z = z;
						if (tag != "")
						{
							if (!environ.Tags.ContainsKey(tag))
							{
								environ.Tags.Add(tag, new List<Policko>());
							}
							environ.Tags[tag].Add(environ.Fields[x, y]);
						}
						environ.Fields[x, y].TextureID = texture;
						if (monster != "")
						{
							// Monsters spawn only on an environment's first load, and never if
							// their ID is in DeadMonsters. They stand at the field's centre, x +
							// 0.5 and y + 0.5.
							if (!environ.LoadedIntoMemory && !environ.DeadMonsters.Contains(mids))
							{
								environ.NPCs.Add(this.CreateNewMonster(mids, x + 0.5f, y + 0.5f, monster, -1f));
							}
							mids++;
						}
					}
				}
			}
			r.Close();
			// This tests CurrentEnvironment's flag, not environ's. Obstacle IDs are numbered in a
			// fixed order: horizontal doors, then vertical doors, then both chest kinds.
			if (!this.CurrentEnvironment.LoadedIntoMemory)
			{
				if (environ.Tags.ContainsKey("HORIZONTALDOOR"))
				{
					List<Policko> horDoors = environ.Tags["HORIZONTALDOOR"];
					foreach (Policko p in horDoors)
					{
						int nz = environ.CeilingLevel;
						// A horizontal door is 4 by 1 with no rotation, and a vertical one is 1 by
						// 4 turned by pi/2. Both are as tall as CeilingLevel, unlocked but
						// blocking.
						Obstacle obst = new Obstacle(obstids, ii("Door", "Dveře"), ObstacleType.Door, new Vector2(p.X, p.Y), new Vector2(4, 1f), 0.0f, this.imgIconDoor, nz, "", null);
						obst.Locked = false;
						obst.Blocking = true;
						environ.Structures.Add(obst);
						obstids++;
					}
				}
				if (environ.Tags.ContainsKey("VERTICALDOOR"))
				{
					List<Policko> verDoors = environ.Tags["VERTICALDOOR"];
					foreach (Policko p in verDoors)
					{
						int nz = environ.CeilingLevel;
						Obstacle obst = new Obstacle(obstids, ii("Door", "Dveře"), ObstacleType.Door, new Vector2(p.X, p.Y), new Vector2(1, 4f), (float)Math.PI / 2.0f, this.imgIconDoor, nz, "", null);
						obst.Locked = false;
						obst.Blocking = true;
						environ.Structures.Add(obst);
						obstids++;
					}
				}
				if (environ.Tags.ContainsKey("RCHEST1H"))
				{
					List<Policko> horTh = environ.Tags["RCHEST1H"];
					foreach (Policko p in horTh)
					{
						// The true argument marks chests from the horizontal tag; the vertical tag
						// passes false.
						environ.Structures.Add(this.CreateNewChest(obstids, p, true, 1, null, true));
						obstids++;
					}
				}
				if (environ.Tags.ContainsKey("RCHEST1V"))
				{
					List<Policko> verTh = environ.Tags["RCHEST1V"];
					foreach (Policko p in verTh)
					{
						environ.Structures.Add(this.CreateNewChest(obstids, p, false, 1, null, true));
						obstids++;
					}
				}
			}
		}

		private TextureID TextureIDFromString(string texturename)
		{
			// Names must match exactly, including case. Any other name throws and stops the map
			// load.
			switch (texturename)
			{
				case "Grass": return TextureID.Grass;
				case "Sand": return TextureID.Sand;
				case "Walkway": return TextureID.Walkway;
				case "Water": return TextureID.Water;
				case "Brown": return TextureID.Brown;
				case "Snow": return TextureID.Snow;
				case "Cobblestone": return TextureID.Cobblestone;
				case "Templefloor": return TextureID.Templefloor;
				case "Templewall": return TextureID.Templewall;
				case "Wood": return TextureID.Wood;
				case "Darkwood": return TextureID.Darkwood;
				default:
					throw new Exception("unknown terrain");
			}
		}

		public void Unlock(Obstacle o)
		{
			o.Locked = false;
		}


		private void Overhead(string text, Color color)
		{
			// After the new message is added, older ones are walked backward and pushed so each
			// sits at least 30 above the next. Example: new at Y 0 and previous at Y 10 moves the
			// previous one to 30.
			this.Overheads.Add(new Overhead(text, color, 6.0f));
			if (this.Overheads.Count > 1)
			{
				for (int i = this.Overheads.Count - 2; i >= 0; i--)
				{
					if (this.Overheads[i].Y - 30f <= this.Overheads[i + 1].Y)
					{
						this.Overheads[i].Y = this.Overheads[i + 1].Y + 30f;
					}
				}
			}
		}

		public void DrawOverheads(float elapsedSeconds)
		{
				// Each message is drawn twice: a black copy 2 pixels up and left, then the
				// coloured text. Y grows 20 per second, and a message starting at 0 is removed at
				// 300, after 15 s.
				for (int i = 0; i < this.Overheads.Count; i++)
				{
					Overhead o = this.Overheads[i];
					this.DrawStringSimplified(o.Text, new Rectangle( 2, SCREENHEIGHT - 250 + (int) o.Y - 2, SCREENWIDTH - this.RIGHTBARSIZE, 100), Color.Black, this.fontMediumBold, TextAlignment.Top);
					this.DrawStringSimplified(o.Text, new Rectangle( 0, SCREENHEIGHT - 250 + (int) o.Y, SCREENWIDTH - this.RIGHTBARSIZE, 100), o.Color, this.fontMediumBold, TextAlignment.Top);
					o.Y += (elapsedSeconds * 20f);
					if (o.Y >= 300)
					{
						// The post-decrement keeps the index on the element that moved into the
						// removed slot.
						this.Overheads.RemoveAt(i--);
					}
				}
		}

		public Texture2D Texture2DFromTexture2DID(Texture2DID id)
		{
			// An unknown ID falls back to imgBlueBackground instead of throwing.
			switch (id)
			{
				case Texture2DID.Ammobox: return this.imgItemAmmoBox;
				case Texture2DID.AntiqueTrinket: return this.imgItemAntiqueTrinket;
				case Texture2DID.AssaultRifle: return this.imgItemAssaultRifle;
				case Texture2DID.Goldfish: return this.imgItemGoldfish;
				case Texture2DID.Healthbox: return this.imgItemHealthBox;
				case Texture2DID.Pistol: return this.imgItemPistol;
				case Texture2DID.Shotgun: return this.imgItemShotgun;
				case Texture2DID.SilverChalice: return this.imgItemSilverChalice;
				default: return this.imgBlueBackground;
			}
		}

		public Rectangle Rectangle2DFromTextureID(TextureID id)
		{
			// The atlas uses 64-pixel cells, four to a row. Any other ID gets the whole 256 by 256
			// area.
			switch (id)
			{
				case TextureID.Grass: return new Rectangle(0, 0, 64, 64);
				case TextureID.Walkway: return new Rectangle(64, 0, 64, 64);
				case TextureID.Sand: return new Rectangle(128, 0, 64, 64);
				case TextureID.Water: return new Rectangle(192, 0, 64, 64);
				case TextureID.Brown: return new Rectangle(0, 64, 64, 64);
				case TextureID.Snow: return new Rectangle(64, 64, 64, 64);
				case TextureID.Cobblestone: return new Rectangle(128, 64, 64, 64);
				case TextureID.Templefloor: return new Rectangle(192, 64, 64, 64);
				case TextureID.Templewall: return new Rectangle(0, 128, 64, 64);
				case TextureID.Wood: return new Rectangle(64, 128, 64, 64);
				case TextureID.Darkwood: return new Rectangle(128, 128, 64, 64);
				default: return new Rectangle(0, 0, 256, 256);
			}
		}

		/// <summary>
		/// Maps a position in tiles onto a point on a texture
		/// </summary>
		public Vector2 Vector2_3D_FromTextureID(TextureID id, Vector2 position)
		{
			// Each offset is the texture's quarter cell in the atlas, and position is scaled from
			// there. Example: Sand at (2,1) gives (0.5 + 0.5, 0 + 0.25), which is (1.0, 0.25).
			switch (id)
			{
				case TextureID.Grass: return position * 0.25f;
				case TextureID.Walkway: return new Vector2(0.25f, 0f) + position *0.22f ;
				case TextureID.Sand: return new Vector2(0.5f, 0f) + position *0.25f;
				case TextureID.Water: return new Vector2(0.75f, 0f) + position *0.25f ;
				case TextureID.Brown: return new Vector2(0f, 0.26f) + position *0.23f;
				case TextureID.Snow: return new Vector2(0.25f, 0.25f) + position * 0.22f ;
				case TextureID.Cobblestone: return new Vector2(0.5f, 0.25f) + position *0.25f;
				case TextureID.Templefloor: return new Vector2(0.75f, 0.25f) + position *0.25f;
				case TextureID.Templewall: return new Vector2(0f, 0.5f) + position * 0.25f;
				case TextureID.Wood: return new Vector2(0.25f, 0.5f) + position * 0.22f;
				case TextureID.Darkwood: return new Vector2(0.5f, 0.5f) + position * 0.25f;
				default: return position * 1.0f;
			}
		}

		/// <summary>
		/// Determines UV coordinates.
		/// </summary>
		public Rectangle RectangleUVFromTextureID(TextureID id)
		{
			// Returns the full unit area for every id.
			return new Rectangle(0, 0, 1, 1);
		}

		#region thread control
		
		public void InternetParseResponse()
		{
			string response="";
			this.IRP_YourPosition = 0;
			this.IRP_YourTimePosition = 0;
			this.IRP_GoldResults = new List<ResultLine>();
			this.IRP_TimeResults = new List<ResultLine>();
			lock (this.MutexInternet)
			{
				// Only the copy happens under the lock; the parsing runs outside it.
				response = this.ResponseHighScore;
			}
			try
			{
				// The response has three sections split by "***": gold lines, time lines and
				// positions. Lines split on ";;" and fields on "::". Example:
				// "a::1::2***b::3::4***5;;6" gives one line each and positions 5 and 6.
				string[] thirds = response.Split(new string[]{"***"},StringSplitOptions.None);
				string[] goldLines = thirds[0].Split(new string[] { ";;" }, StringSplitOptions.RemoveEmptyEntries);
				string[] goldParts;
				foreach (string s in goldLines)
				{
					goldParts = s.Split(new string[] { "::" }, StringSplitOptions.None);
					this.IRP_GoldResults.Add(new ResultLine(goldParts[0], goldParts[1], goldParts[2]));
				}
				string[] timeLines = thirds[1].Split(new string[] { ";;" }, StringSplitOptions.RemoveEmptyEntries);
				string[] timeParts;
				foreach (string s in timeLines)
				{
					timeParts = s.Split(new string[] { "::" }, StringSplitOptions.None);
					this.IRP_TimeResults.Add(new ResultLine(timeParts[0], timeParts[1], timeParts[2]));
				}
				string[] posLines = thirds[2].Split(new string[] { ";;" }, StringSplitOptions.None);
				IRP_YourPosition = int.Parse(posLines[0]);
				IRP_YourTimePosition = int.Parse(posLines[1]);
			}
			catch
			{
				// Any failure, such as an empty response with no second section, sets both
				// positions to -1. Lines parsed before the failure are kept.
				IRP_YourPosition = -1;
				IRP_YourTimePosition = -1;
			}
		}

		private void InitiateVictory(int gold, int seconds)
		{
			ResultsSent = false;
			this.InternetResponseParsed = false;
			this.VictoryBlockingInput = true;
			this.VictoryFanfarePlayed = false;
			// The inputs are stored and the old response cleared before the thread starts, so the
			// thread never reads stale values. The method returns without waiting for the result.
			lock (this.MutexInternet)
			{
				InternetGold = gold;
				InternetSeconds = seconds;
				InternetLevelID = this.CurrentLevel.ID;
				ResponseHighScore = "";
			}
			Thread t = new Thread(this.GetHighScore);
			t.Start();
		}

		
		public void GetHighScore()
		{

			string LevelID;
			string gold, seconds;
			lock (this.MutexInternet)
			{
				LevelID = this.InternetLevelID;
				gold = this.InternetGold.ToString();
				seconds = this.InternetSeconds.ToString();
			}

			// The request blocks on the network outside the lock, so other users of MutexInternet
			// are not held up meanwhile.
			string response = Internet("action=GETHIGHSCORE&level=" + LevelID + "&gold=" + gold + "&time=" + seconds);
			
			lock (this.MutexInternet)
			{
				this.ResponseHighScore = response;
			}
		}

		public void EquatecSend()
		{
			string log = "";
			lock (this.MutexInternet)
			{
				// The log is taken and emptied in one locked step, so entries added during sending
				// wait for the next send.
				log = this.InternetEqatecLog;
				this.InternetEqatecLog = "";
			}
			Internet("action=EQUATEC&log=" + log);
		}

		public void SendFeedback()
		{
			string feedback;
			lock (this.MutexInternet)
			{
				feedback = this.SubmittableFeedbackText;
			}
			// The feedback text is escaped, and null is sent as an empty value.
			Internet("action=SPECIALEVENT&eventname=feedback&log=::TEXT=" + Uri.EscapeDataString(feedback ?? "") + "::INSTALLID=" + globalSettings.InstallID);
		}

		public void SendOwnResult()
		{
			string name, gold, seconds, LevelID;
			lock (this.MutexInternet)
			{
				LevelID = this.InternetLevelID;
				name = this.InternetName;
				gold = this.InternetGold.ToString();
				seconds = this.InternetSeconds.ToString();
			}
			// Only the name is escaped; gold and time are plain numbers.
			Internet("action=UPLOADRESULT&level=" + LevelID + "&name=" + Uri.EscapeDataString(name ?? "") + "&gold=" + gold + "&time=" + seconds);
			
		}

		public string Internet(string query)
		{
			// Any exception gives an empty string. InternetParseResponse turns that into positions
			// of -1.
			try
			{
				WebClient client = new WebClient();
				string response = client.DownloadString("http://highscores.example/control.php?" + query);

				return response;
			}
			catch
			{
				return "";
			}
		}
		#endregion
	}
}
