using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using BrothersForeverNS;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Streamstep.Tests
{
    /// <summary>
    /// The real game, started once the way Program starts it (LoadContent, then frames), on a thread of its own:
    /// MonoGame wants every graphics call on the thread that created the device.
    /// </summary>
    public sealed class GameHost : IDisposable
    {
        /// <summary>
        /// Work for the game thread. Only that thread ever touches Game.
        /// </summary>
        readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
        readonly Thread thread;
        public BrothersForever Game;
        public object ScreenAfterStart;

        public GameHost()
        {
            // Runs queued actions in order until Dispose calls CompleteAdding.
            thread = new Thread(() => { foreach (Action a in work.GetConsumingEnumerable()) a(); });
            thread.Start();
            Do(() =>
            {
                Game = new BrothersForever();
                // A few frames carry the game through its start-up before any test runs.
                for (int i = 0; i < 3; i++) Game.RunOneFrame();
                ScreenAfterStart = Get("CurrentScreen");
            });
        }

        /// <summary>Runs an action on the game's thread.</summary>
        public void Do(Action action)
        {
            Exception error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                // The exception is caught on the game thread and handed back, and done is set even
                // on failure so the caller never hangs. Calling Do from inside a Do action would
                // wait forever, because the only thread that could run the new action is the one
                // waiting.
                work.Add(() => { try { action(); } catch (Exception e) { error = e; } done.Set(); });
                done.Wait();
            }
            // Rethrows on the test thread while keeping the original stack trace.
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }

        /// <summary>Runs frames of the game with the mouse held at the centre (no turning).</summary>
        public void Frames(int count)
        {
            Do(() =>
            {
                for (int i = 0; i < count; i++)
                {
                    // 512,384 is the centre of the 1024×768 window the tests keep. Resetting the
                    // mouse there before each frame keeps the heading unchanged.
                    Mouse.SetPosition(512, 384);
                    Game.RunOneFrame();
                }
            });
        }

        /// <summary>Starts a new game through the real loading path and enters Streamstep.</summary>
        public void NewGame()
        {
            Do(() =>
            {
                // Clears popups, dialogue and queued voices left by the previous test.
                CloseTalk();
                Game.VoiceQueue.Clear();
                Set("CurrentVoice", null);
                Game.StartOrLoadGame(new StartOrLoadGameParams(true, ""));
                Set("CurrentScreen", Enum.Parse(typeof(BrothersForeverNS.Screen), "Level"));
                Game.LeaveBriefing();
                Game.EnterEnvironment();
                Game.globalSettings.HlaskyFrequency = HlaskyFrequencies.Some_Level2;
            });
        }

        const BindingFlags All = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        public object Get(string name)
        {
            // Looks for a field first, then a property. If neither exists, GetProperty returns
            // null and the call fails with a NullReferenceException.
            FieldInfo f = typeof(BrothersForever).GetField(name, All);
            return f != null ? f.GetValue(Game) : typeof(BrothersForever).GetProperty(name, All).GetValue(Game);
        }

        public T Get<T>(string name) { return (T)Get(name); }

        /// <summary>
        /// Sets fields only; a property name will not be found.
        /// </summary>
        public void Set(string name, object value) { typeof(BrothersForever).GetField(name, All).SetValue(Game, value); }

        public object Call(string name, params object[] args)
        {
            // Takes the first method whose parameter count matches and whose every argument either
            // fits the parameter or is null. A boxed value also matches a Nullable<T> of its type,
            // which IsInstanceOfType alone does not accept. Null matches any parameter, so an
            // overload can be picked that takes a different type.
            foreach (MethodInfo m in typeof(BrothersForever).GetMethods(All))
                if (m.Name == name && m.GetParameters().Length == args.Length
                    && m.GetParameters().Select((par, i) => args[i] == null || Nullable.GetUnderlyingType(par.ParameterType) == args[i].GetType() || par.ParameterType.IsInstanceOfType(args[i])).All(ok => ok))
                    return m.Invoke(Game, args);
            throw new MissingMethodException(name);
        }

        public Character Player { get { return Get<Character>("Player"); } }
        public List<Obstacle> Obstacles { get { return Get<List<Obstacle>>("Obstacles"); } }

        public bool IsBlocked(Vector2 target, Vector2 from)
        {
            return (bool)Call("IsBlocked", target, false, false, 0f, from);
        }

        /// <summary>Moves the player into an environment through its entrance's Confirm popup (InteractWithBuilding, first button).</summary>
        public void Enter(Obstacle entrance)
        {
            CloseTalk();
            Game.InteractWithBuilding(entrance);
            // Button 0 of the entrance's Confirm popup is the one that enters.
            Game.EffectPopupButtonAction(Game.ActivePopup, Game.ActivePopup.Buttons[0]);
        }

        /// <summary>Ends a conversation and closes the popups, as ESC does.</summary>
        public void CloseTalk()
        {
            Game.CurrentDialogue = null;
            Game.PopupStack.Clear();
            Game.ActivePopup = null;
        }

        /// <summary>One Update in which the left mouse button is released, as after a click.</summary>
        public void Click()
        {
            Mouse.SetPosition(512, 384);
            // The old state has the left button pressed, while the real mouse is not pressed.
            // Update therefore sees a release at the centre, which is how the game reads a click.
            Set("oldMs", new MouseState(512, 384, 0, ButtonState.Pressed, ButtonState.Released, ButtonState.Released, ButtonState.Released, ButtonState.Released));
            // Update is called directly with one sixtieth of a second elapsed.
            Call("Update", new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1 / 60.0)));
        }

        public void Dispose()
        {
            // The game is disposed on its own thread. Then the queue is closed and the thread is
            // joined once it has drained.
            Do(() => Game.Dispose());
            work.CompleteAdding();
            thread.Join();
        }
    }

    /// <summary>
    /// The collection fixture makes xUnit create one GameHost for all the test classes and dispose
    /// it at the end.
    /// </summary>
    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameHost> { }
}
