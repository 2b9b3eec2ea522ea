/*
 * Plain holders of settings and startup choices. GameSettings is a value type, so assigning it
 * copies every field. Resolution pairs a width and height, and StartOrLoadGameParams says whether
 * to start a new game or load from a file.
 */
namespace BrothersForeverNS
{
    /// <summary>
    /// Options kept in the settings file.
    /// </summary>
    public struct GameSettings
    {
        public int VideoLevel;
        /// <summary>
        /// Above None_Level1, this lets chest-opening voice lines play.
        /// </summary>
        public HlaskyFrequencies HlaskyFrequency;
        public int PreferredWindowWidth;
        public int PreferredWindowHeight;
        public float MusicVolume;
        public float SFXVolume;
        public float VoiceVolume;
        public float Sensitivity;
        public bool FullScreen;
        public bool ConfirmEveryPurchase;
        public string InstallID;
    }

    public class Resolution
    {
        public int Width, Height;

        public Resolution(int width, int height)
        {
            Width = width;
            Height = height;
        }
    }

    public class StartOrLoadGameParams
    {
        public bool NewGame;
        public string Filename;

        public StartOrLoadGameParams(bool newGame, string filename)
        {
            NewGame = newGame;
            Filename = filename;
        }
    }
}
