/*
 * Checks the game as the shared "Game" collection host starts it: it opens on the Menu screen with
 * its settings file written and an omniBuffer value set. It also checks that stacked popups fade
 * in and out while the newest stays active, and that a button click does nothing until a handler
 * is assigned.
 */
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
        public void PopupsFadeInAndOutAndTheTopOneIsActive()
        {
            host.Do(() =>
            {
                host.CloseTalk();
                Popup options = Popup.CreateOptions();
                Popup quit = Popup.CreateConfirm("?", null, "QUIT", "QUIT", "Yes", "No");
                host.Game.NewPopup(options);
                host.Game.NewPopup(quit);
                // The popup pushed last becomes the active one.
                Assert.Same(quit, host.Game.ActivePopup);
                host.Game.UpdatePopups(0.1f);
                // After 0.1 s the quit popup's alpha is only partway up, and a further 1 s brings
                // it fully to 1.
                Assert.InRange(quit.Alfa, 0.5f, 0.9f);
                host.Game.UpdatePopups(1f);
                Assert.Equal(1f, quit.Alfa);

                // Pressing the quit popup's second button closes it, so the options popup beneath
                // becomes active again.
                host.Game.EffectPopupButtonAction(quit, quit.Buttons[1]);
                Assert.Same(options, host.Game.ActivePopup);
                // The closed popup stays in the stack while it fades out, and the next 1 s update
                // removes it.
                Assert.Contains(quit, host.Game.PopupStack);
                host.Game.UpdatePopups(1f);
                Assert.DoesNotContain(quit, host.Game.PopupStack);
                host.CloseTalk();
            });
        }

        [Fact]
        public void ControlInvokesItsClickOnlyWhenItHasOne()
        {
            int clicks = 0;
            Button button = new Button(new Microsoft.Xna.Framework.Rectangle(0, 0, 10, 10), "OK");
            // This call has no OnClick to run and must not count, so only the later call makes
            // clicks equal 1.
            button.InvokeClick();
            button.OnClick = () => clicks++;
            button.InvokeClick();
            Assert.Equal(1, clicks);
        }
    }
}
