/*
 * Drives the shared game through combat: each test starts a fresh game with host.NewGame, changes
 * state inside host.Do so it runs on the game's thread, advances real frames with host.Frames,
 * then asserts inside another host.Do. Private members of BrothersForever are reached by name
 * through host.Call, host.Get and host.Set, so renaming one of them breaks these tests only at run
 * time. Every test here begins with NewGame because the same game instance serves the whole
 * collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrothersForeverNS;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Streamstep.Tests
{
    /// <summary>
    /// Joins the Game collection, so xUnit passes this class the one shared GameHost and does not
    /// run it in parallel with the other classes in that collection.
    /// </summary>
    [Collection("Game")]
    public class CombatTests
    {
        readonly GameHost host;
        public CombatTests(GameHost host) { this.host = host; }

        [Fact]
        public void PlayersProjectileKillsAMonsterAndLeavesItsCorpse()
        {
            host.NewGame();
            Monster target = null;
            host.Do(() =>
            {
                target = host.Game.Monsters[0];
                // Very low HP so that a single hit is expected to kill the monster; the asserts
                // after eight frames rely on that death having happened.
                target.HP = 0.1f;
                // The player stands three units from the target, and the heading of π set next is
                // what aims the shot at it.
                host.Player.Location = target.Location + new Vector2(0f, 3f);
                host.Call("SetHeading", (float)Math.PI);
                // The private method is found by name and argument types through host.Call, so the
                // float speed and the ROZPTYL_NONE value must match its parameters.
                host.Call("PlayerFireProjectile", host.Game.PROJECTILE_VITESSE, BrothersForever.ROZPTYL_NONE);
            });
            // Eight frames give the projectile time to travel the three units and hit.
            host.Frames(8);
            host.Do(() =>
            {
                Assert.DoesNotContain(target, host.Game.CurrentEnvironment.NPCs);
                // A dead monster is remembered by its PersonalID in the environment, not by
                // reference.
                Assert.Contains(target.PersonalID, host.Game.CurrentEnvironment.DeadMonsters);
                Assert.Equal(target.XP, host.Player.XP);
                // Single also asserts that exactly one corpse exists after the kill.
                Obstacle corpse = host.Obstacles.Single(o => o.Type == ObstacleType.Corpse);
                Assert.Equal(-1, corpse.ID);
                Assert.Equal(target.Name, corpse.MonsterName);
                Assert.Equal(target.Location, corpse.Location);
                Assert.True(corpse.Inventory.Gold > 0);
                // The small step keeps the player beside the corpse. Setting oldKs to Space held
                // means the next frame sees Space released, the same press-then-release pattern
                // Click uses for the mouse, and that frame is expected to loot the corpse.
                host.Player.Location += new Vector2(0.3f, 0f);
                host.Set("oldKs", new KeyboardState(Keys.Space));
            });
            host.Frames(1);
            host.Do(() =>
            {
                Assert.DoesNotContain(host.Obstacles, o => o.Type == ObstacleType.Corpse);
                Assert.True(host.Player.Gold > 0);
                List<Overhead> overheads = host.Game.Overheads;
                // The kill message and then the loot message are expected to be the last two
                // overheads, in the order they were raised.
                Overhead killed = overheads[overheads.Count - 2], loot = overheads.Last();
                float lootY = loot.Y;
                // With an argument of 1f, the test expects DrawOverheads to drop an overhead at Y
                // 300 and to move each remaining one by 20.
                killed.Y = 300f;
                SpriteBatch sb = host.Get<SpriteBatch>("spriteBatch");
                // DrawOverheads draws through the game's own SpriteBatch, so the call has to sit
                // between Begin and End.
                sb.Begin();
                host.Game.DrawOverheads(1f);
                sb.End();
                Assert.DoesNotContain(killed, overheads);
                Assert.Equal(lootY + 20f, loot.Y);
            });
        }

        [Fact]
        public void LevelUpGivesWhatItsButtonPromisesAndDamageSkillRaisesProjectiles()
        {
            host.NewGame();
            host.Do(() =>
            {
                Character p = host.Player;
                p.XP = p.NewLevelXP;
                p.HP = 1f;
                int newLevelXP = p.NewLevelXP, ammo = p.Ammo;
                host.Game.LevelUp();
                Assert.Equal(2, p.Level);
                Assert.Equal(2, p.GrowthPoints);
                Assert.Equal(p.MaxHP, p.HP);
                Assert.True(p.Gold > 0);
                Assert.True(p.Ammo > ammo);
                Assert.True(p.NewLevelXP > newLevelXP);

                List<object> projectiles = ((System.Collections.IEnumerable)host.Get("Projectiles")).Cast<object>().ToList();
                host.Call("PlayerFireProjectile", 0f, BrothersForever.ROZPTYL_NONE);
                p.SkillLevels[Skill.Damage]++;
                host.Call("PlayerFireProjectile", 0f, BrothersForever.ROZPTYL_NONE);
                List<float> damages = ((System.Collections.IEnumerable)host.Get("Projectiles")).Cast<object>().Except(projectiles)
                    .Select(o => (float)o.GetType().GetField("Damage").GetValue(o)).ToList();
                Assert.True(damages[1] > damages[0]);
            });
        }

        [Fact]
        public void WeaponsCycleThroughThePistolShotgunAndRifle()
        {
            host.NewGame();
            host.Do(() =>
            {
                Character p = host.Player;
                Assert.Equal("Pistol", p.EquippedWeapon.Name);
                p.NextWeapon();
                Assert.Equal("Shotgun", p.EquippedWeapon.Name);
                Assert.Equal(4, p.EquippedWeapon.BulletsPerShot);
                p.NextWeapon();
                p.NextWeapon();
                Assert.Equal("Pistol", p.EquippedWeapon.Name);
                p.PreviousWeapon();
                Assert.Equal("Assault Rifle", p.EquippedWeapon.DisplayName);
                Assert.Equal((int)WeaponID.AssaultRifle, p.equippedWeaponID);
            });
        }

        [Fact]
        public void DeathInTheTempleSendsThePlayerToStreamstepsRespawnPointAtHalfHP()
        {
            host.NewGame();
            host.Do(() =>
            {
                host.Enter(host.Obstacles.Single(o => o.EnvironmentDungeonEntranceName == "Abandoned Temple"));
                Assert.Equal("Abandoned Temple", host.Game.CurrentEnvironment.Name);
                host.Player.HP = 0f;
            });
            host.Frames(1);
            host.Do(() =>
            {
                Assert.Equal("Streamstep", host.Game.CurrentEnvironment.Name);
                Assert.Equal(new Vector2(95f, 17f), host.Player.Location);
                Assert.InRange(host.Player.HP, host.Player.MaxHP / 2f, host.Player.MaxHP / 2f + 0.1f);
            });
        }
    }
}
