/*
 * Enumerations shared across the game. Some orders matter: HlaskyFrequencies is compared with >,
 * so its levels must stay in rising order. WeaponID values serve as the integer indices Character
 * cycles through, from Pistol at 0 to AssaultRifle at 2.
 */
namespace BrothersForeverNS
{
    public enum PopupType { Confirm, Dialogue, EscMenu, Options, PlayerMenu, Riddle, SaveLoad, SendFeedback, Trade }

    /// <summary>
    /// Darkwood is the texture indoor terrain uses for its ceiling.
    /// </summary>
    public enum TextureID { Grass, Walkway, Sand, Water, Brown, Snow, Cobblestone, Templefloor, Templewall, Wood, Darkwood }

    public enum Texture2DID { Ammobox, AntiqueTrinket, AssaultRifle, Goldfish, Healthbox, Pistol, Shotgun, SilverChalice }

    public enum Skill { None, Health, Damage }

    public enum Screen { Intro, Splash, Menu, LoadingGame, Level, Credits }

    public enum MenuButtons
    {
        None, StartNewGame, LoadGame, Options, Credits, ExitToWindows, SaveGame, ReturnToGame, ReturnToMenu,
        Popupbutton1, Popupbutton2, Popupbutton3, Popupbutton4, DialogueOption, ConfirmEveryPurchase, SaveSlot,
        CharacterTab, InventoryTab, QuestTab, LevelUp, SendFeedback,
        MusicVolume, SFXVolume, VoiceVolume, SensitivitySlider, VideoSlider, VideoModeSlider, FullscreenMode,
        Resolution1024x768, Resolution1280x1024, Resolution1680x1050, HF2, HF3, HF4
    }

    public enum WeaponID { Pistol, Shotgun, AssaultRifle }

    public enum WeaponSpecialEffect { None, Shotgun }

    public enum PlayerMenuTab { Character, Inventory, Quests }

    public enum MiniMapMode { Textural }

    public enum LanguageID { English, Czech }

    public enum InterfaceControlStyle { Old, BlueButton, GiantBlueButton, BlueSlider, BlueDialogue, BlueCheckbox, BlueRadioButton }

    public enum DrawMode { D3D, D2, DallD }

    /// <summary>
    /// Only Corpse makes an obstacle non-blocking, and only House can offer trade.
    /// </summary>
    public enum ObstacleType { Door, Chest, House, Corpse, Ammo, Hefaistos, TextDocument, Radio, CenterObstacle }

    public enum HlaskyFrequencies { None_Level1, Some_Level2, All_Level3 }
}
