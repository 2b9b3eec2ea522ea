/*
 * Checks what a new game sets up in Streamstep (position, shared lists, buildings, monsters) and
 * how collision and terrain act on the player. Both tests start with NewGame on the shared game,
 * then advance real frames to see the update loop's effects.
 */
using System.Linq;
using BrothersForeverNS;
using Microsoft.Xna.Framework;
using Xunit;

namespace Streamstep.Tests
{
    [Collection("Game")]
    public class NewGameTests
    {
        readonly GameHost host;
        public NewGameTests(GameHost host) { this.host = host; }

        [Fact]
        public void NewGameLoadsStreamstepWithItsHousesAndMonsters()
        {
            host.NewGame();
            host.Do(() =>
            {
                Assert.Equal("Streamstep", host.Game.CurrentEnvironment.Name);
                Assert.Equal(100f, host.Game.LoadingPercentage);
                Assert.Equal(new Vector2(143f, 243f), host.Player.Location);
                // Same asserts that the game works directly on the environment's lists, not on
                // copies, so changes made through host.Obstacles or Monsters reach the
                // environment.
                Assert.Same(host.Game.CurrentEnvironment.Structures, host.Obstacles);
                Assert.Same(host.Game.CurrentEnvironment.NPCs, host.Game.Monsters);
                Assert.Equal(3, host.Obstacles.Count(o => o.SpaceOffersDialogue));
                Assert.Single(host.Obstacles, o => o.SpaceOffersTrade);
                Assert.Single(host.Obstacles, o => o.EnvironmentDungeonEntranceName == "Abandoned Temple");
                // Every obstacle ID is distinct: the distinct count equals the full count.
                Assert.Equal(host.Obstacles.Count, host.Obstacles.Select(o => o.ID).Distinct().Count());
                Assert.Equal(7, host.Game.Monsters.Count);
                // The nearest monster is moved to the front, so one frame has to reorder the list
                // for the check below to pass.
                Monster nearest = host.Game.Monsters.OrderBy(m => (m.Location - host.Player.Location).LengthSquared()).First();
                host.Game.Monsters.Remove(nearest);
                host.Game.Monsters.Insert(0, nearest);
            });
            host.Frames(1);
            // This runs on the test thread once Frames has returned and the game thread is idle;
            // the list is expected in descending distance, farthest first.
            float[] distances = host.Game.Monsters.Select(m => (m.Location - host.Player.Location).LengthSquared()).ToArray();
            Assert.Equal(distances.OrderByDescending(d => d), distances);
        }

        [Fact]
        public void HousesAndWallsStopThePlayerAndHillsCarryHimUp()
        {
            host.NewGame();
            host.Do(() =>
            {
                Obstacle hall = host.Obstacles.First(o => o.Name == "Town Hall");
                // Stepping from half a unit before to half a unit past the hall's location, three
                // units along Y, must be blocked by the building.
                Assert.True(host.IsBlocked(hall.Location + new Vector2(0.5f, 3f), hall.Location + new Vector2(-0.5f, 3f)));
                // At x 110.5, moving from y 41.5 to 42.05 is blocked while moving to 40.5 is not,
                // so a wall lies between 41.5 and 42.05.
                Assert.True(host.IsBlocked(new Vector2(110.5f, 42.05f), new Vector2(110.5f, 41.5f)));
                Assert.False(host.IsBlocked(new Vector2(110.5f, 40.5f), new Vector2(110.5f, 41.5f)));
                host.Player.Location = new Vector2(40.5f, 80.5f);
            });
            host.Frames(2);
            // After two frames on the tile at (40.5, 80.5), the player's BasicAltitude is expected
            // to be between 2.5 and 3.
            Assert.InRange(host.Player.BasicAltitude, 2.5f, 3f);
        }
    }
}
