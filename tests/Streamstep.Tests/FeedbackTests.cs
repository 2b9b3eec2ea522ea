/*
 * Tests typing into the feedback popup and sending feedback to the server. Type raises
 * GameWindow's text-input event through reflection, so the game receives characters as if they
 * came from the keyboard, and host.Click runs the Update that handles them. The second test points
 * the process-wide default web proxy at a local TCP listener, runs SendFeedback on its own thread,
 * and reads the proxied request line to check the query it carries.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using BrothersForeverNS;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Streamstep.Tests
{
    [Collection("Game")]
    public class FeedbackTests
    {
        readonly GameHost host;
        public FeedbackTests(GameHost host) { this.host = host; }

        /// <summary>
        /// Finds OnTextInput among the public and non-public instance methods and passes either the
        /// args alone or the window plus the args, depending on how many parameters the method
        /// takes.
        /// </summary>
        void Type(char character, Keys key)
        {
            MethodInfo raise = typeof(GameWindow).GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)
                .First(m => m.Name == "OnTextInput");
            TextInputEventArgs e = new TextInputEventArgs(character, key);
            raise.Invoke(host.Game.Window, raise.GetParameters().Length == 1 ? new object[] { e } : new object[] { host.Game.Window, e });
        }

        [Fact]
        public void TypedTextGoesIntoTheFeedbackWithBackspaceAndLineBreaks()
        {
            host.NewGame();
            host.Do(() =>
            {
                // Starts from empty text, because the shared game may still hold text from an
                // earlier test.
                host.Game.FeedbackText = "";
                host.Game.NewPopup(Popup.CreateFeedback());
                // Trace: "Hi!" is typed, backspace removes the "!", Enter appends
                // Environment.NewLine, and then "x" is added, which gives the expected "Hi" +
                // NewLine + "x".
                foreach (char c in "Hi!") Type(c, Keys.None);
                host.Click();
                Type('\b', Keys.Back);
                host.Click();
                Type('\r', Keys.Enter);
                host.Click();
                Type('x', Keys.X);
                host.Click();
                Assert.Equal("Hi" + Environment.NewLine + "x", host.Game.FeedbackText);
                SpriteFont font = host.Get<SpriteFont>("fontMedium");
                SpriteBatch sb = host.Get<SpriteBatch>("spriteBatch");
                // A single 60-letter word has no break points, so even with wrapping on, the
                // returned bounds must equal the word's full measured width.
                string word = new string('w', 60);
                sb.Begin();
                BrothersForever.DrawString(sb, font, word, new Rectangle(0, 0, 200, 300), Color.Black, BrothersForever.TextAlignment.TopLeft, true, Vector2.Zero, out Rectangle bounds);
                sb.End();
                Assert.Equal((int)font.MeasureString(word).X, bounds.Width);
                host.CloseTalk();
            });
        }

        [Fact]
        public void SendFeedbackReachesTheServerWithTheTextAndInstallID()
        {
            // Port 0 lets the operating system pick a free port, which is then read back from
            // LocalEndpoint.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            IWebProxy proxy = WebRequest.DefaultWebProxy;
            // WebRequest sends proxied requests with the absolute URI on the request line, so the
            // listener sees the full query.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
            try
            {
                host.Game.SubmittableFeedbackText = "Hello, world.ENTER.second line";
                Thread sender = new Thread(host.Game.SendFeedback);
                sender.Start();
                string request = "";
                while (!request.Contains("SPECIALEVENT"))
                {
                    // the periodic play log may come through the same proxy first
                    using (TcpClient client = listener.AcceptTcpClient())
                    using (NetworkStream stream = client.GetStream())
                    {
                        // Only the first line is read, because it already holds the method and the
                        // full URL.
                        request = new StreamReader(stream).ReadLine();
                        // Content-Length 0 and Connection close let the client finish without
                        // waiting for a body, so senders of other requests are released too.
                        byte[] answer = System.Text.Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                        stream.Write(answer, 0, answer.Length);
                    }
                }
                // The sender thread must finish within ten seconds of the feedback request being
                // answered.
                Assert.True(sender.Join(10000));
                // The query arrives percent-encoded; unescaping it lets the assertions below
                // compare plain text.
                string query = Uri.UnescapeDataString(request);
                Assert.Contains("highscores.example/control.php?action=SPECIALEVENT&eventname=feedback", query);
                Assert.Contains("::TEXT=Hello, world.ENTER.second line::", query);
                Assert.Contains("::INSTALLID=" + host.Game.globalSettings.InstallID, query);
            }
            finally
            {
                // DefaultWebProxy is shared by the whole process, so it is restored even when an
                // assertion fails.
                WebRequest.DefaultWebProxy = proxy;
                listener.Stop();
            }
        }
    }
}
