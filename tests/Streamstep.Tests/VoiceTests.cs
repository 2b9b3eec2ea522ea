/*
 * Checks the game's voice lines on the shared host. A queued VoiceDoc plays and shows its subtitle
 * as the upper-cased speaker, a colon and the text. That subtitle clears when the line ends or
 * when StopVoice cuts it short. A melee blow makes the player speak a line from voicebankDoh
 * unless HlaskyFrequency is None_Level1. Line builds every test line from the same short wav,
 * spoken by "Tester".
 */
using System.Collections.Generic;
using System.Threading;
using BrothersForeverNS;
using Microsoft.Xna.Framework;
using Xunit;

namespace Streamstep.Tests
{
    [Collection("Game")]
    public class VoiceTests
    {
        readonly GameHost host;
        public VoiceTests(GameHost host) { this.host = host; }

        VoiceDoc Line(string text)
        {
            return new VoiceDoc(new FSound("./Data/Voices/quip_short.wav"), new Subtitle("Tester", text));
        }

        [Fact]
        public void AQueuedVoiceShowsItsSubtitleWhilePlayingAndStopVoiceEndsItEarly()
        {
            host.NewGame();
            VoiceDoc first = Line("first line"), second = Line("second line");
            host.Do(() => host.Game.VoiceQueue.Add(first));
            host.Frames(2);
            Assert.Equal("TESTER: first line", host.Game.CurrentSubtitle);
            Assert.True(first.FSound.IsPlaying);
            // The 1700 ms of real time lets the clip end, and two frames then let the game clear
            // the subtitle.
            Thread.Sleep(1700);
            host.Frames(2);
            Assert.Equal("", host.Game.CurrentSubtitle);

            host.Do(() => host.Game.VoiceQueue.Add(second));
            host.Frames(2);
            Assert.Equal("TESTER: second line", host.Game.CurrentSubtitle);
            host.Do(() => host.Game.StopVoice(second));
            host.Frames(2);
            Assert.False(second.FSound.IsPlaying);
            Assert.Equal("", host.Game.CurrentSubtitle);
        }

        [Fact]
        public void AMonstersBlowMakesThePlayerSpeakUnlessSmallTalkIsAtItsLowest()
        {
            host.NewGame();
            foreach (HlaskyFrequencies frequency in new[] { HlaskyFrequencies.None_Level1, HlaskyFrequencies.Some_Level2 })
            {
                float hp = 0f;
                host.Do(() =>
                {
                    host.Game.globalSettings.HlaskyFrequency = frequency;
                    // CurrentVoice is cleared so that any voice found after the frame comes from
                    // this blow.
                    host.Set("CurrentVoice", null);
                    // A melee monster placed one unit to the player's right with Charge at
                    // FIRE_CHARGE strikes on the next frame, so HP must drop.
                    Monster m = host.Game.Monsters.Find(x => !x.Ranged);
                    m.Location = host.Player.Location + new Vector2(1f, 0f);
                    m.Charge = host.Game.FIRE_CHARGE;
                    hp = host.Player.HP;
                });
                host.Frames(1);
                Assert.True(host.Player.HP < hp);
                VoiceDoc voice = host.Get<VoiceDoc>("CurrentVoice");
                if (frequency == HlaskyFrequencies.None_Level1)
                    Assert.Null(voice);
                else
                    Assert.Contains(voice, host.Get<List<VoiceDoc>>("voicebankDoh"));
            }
        }
    }
}
