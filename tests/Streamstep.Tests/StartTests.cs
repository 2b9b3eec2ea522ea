using System;
using BrothersForeverNS;
using StormwaveClient.UI_Controls;
using Xunit;

namespace Streamstep.Tests
{
    [Collection("Game")]
    public class StartTests
    {
        readonly GameHost host;
        public StartTests(GameHost host) { this.host = host; }

        [Fact]
        public void GameStartsOnItsMainMenu()
        {
            Assert.Equal("Menu", host.ScreenAfterStart.ToString());
            Assert.True(System.IO.File.Exists(host.Game.settingsFilename));
            Assert.NotNull(host.Get("omniBuffer"));
        }

        [Fact]
        public void ControlInvokesItsClickOnlyWhenItHasOne()
        {
            int clicks = 0;
            Button button = new Button(new Microsoft.Xna.Framework.Rectangle(0, 0, 10, 10), "OK");
            button.InvokeClick();
            button.OnClick = () => clicks++;
            button.InvokeClick();
            Assert.Equal(1, clicks);
        }
    }
}
