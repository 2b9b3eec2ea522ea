/*
 * Part of the game class that builds the weapon table, spawns player and monster projectiles with
 * small random offsets, and plays sound effects, looping sounds, music and voice lines. Every
 * random offset comes from the shared rgen. Volumes come from globalSettings at the moment a sound
 * starts, so later settings changes do not reach sounds already playing. LoadMusic fills the sound
 * fields from the content pipeline. Voice lines are tracked through the single CurrentVoice
 * reference, which decides whether a new line may interrupt.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using FMOD;
using System.Collections.Generic;
using System.Xml.Linq;

namespace BrothersForeverNS
{
    public partial class BrothersForever : Game
    {
        #region Properties

        /// <summary>
        /// One shared generator supplies every spread and position jitter in the projectile methods
        /// below.
        /// </summary>
        public static Random rgen = new Random();
        /// <summary>
        /// Popup.CreateSaveLoadDialog puts this in front of each "/SaveN.xml" name when it looks
        /// for save files.
        /// </summary>
        public static string settingsDirectory = "";
        /// <summary>
        /// Environ.DisplayName and DisplayNameGenitive read this: English gives the raw Name, and
        /// any other language gives the translated names.
        /// </summary>
        public static LanguageID CurrentLanguage = LanguageID.English;

        #endregion

        public void LoadAllWeapons()
        {
            // Clearing first lets the table be rebuilt by calling this again without the same keys
            // already being present.
            Weapons.Clear();
            Weapons.Add(WeaponID.Pistol, new Weapon("Pistol", Texture2DID.Pistol, TimeSpan.FromSeconds(0.5), 7f, 1, WeaponSpecialEffect.None));
            Weapons.Add(WeaponID.Shotgun, new Weapon("Shotgun", Texture2DID.Shotgun, TimeSpan.FromSeconds(0.5), 2f, 4, WeaponSpecialEffect.Shotgun));
            Weapons.Add(WeaponID.AssaultRifle, new Weapon("Assault Rifle", Texture2DID.AssaultRifle, TimeSpan.FromSeconds(0.1), 1.7f, 1, WeaponSpecialEffect.None));
        }

        private void PlayerFireProjectile(float vitesse, float rozptyl)
        {
            // The spawn point and height each get a jitter of (rand - 0.5) / 6, about ±0.083. Each
            // direction component gets ±0.5 / rozptyl added before scaling by vitesse, so a larger
            // rozptyl means a tighter spread; with rozptyl = 10 the offset is ±0.05. The direction
            // is not renormalised after jitter. Damage factor: (Damage * skill * 10 + 100) / 100,
            // so Damage 7 at skill level 2 gives (140 + 100) / 100 = 2.4. The false flag marks a
            // player shot, where monster shots pass true.
            Projectiles.Add(new Projectile(Player.Location + new Vector2(((float)rgen.NextDouble() - .5f) / 6f, ((float)rgen.NextDouble() - .5f) / 6f), PROJECTILE_BASIC_Y + Player.BasicAltitude + ((float)rgen.NextDouble() - .5f) / 6f, new Vector2(Player.Heading.X + ((float)rgen.NextDouble() - .5f) / rozptyl, Player.Heading.Y + ((float)rgen.NextDouble() - .5f) / rozptyl) * vitesse, null, null, Matrix.Identity, Player.YAngle, false, (Player.EquippedWeapon.Damage * Player.SkillLevels[Skill.Damage] * 10f + 100f) / 100f));
        }

        private void MonsterFireProjectile(Monster m)
        {
            if (Projectiles.Count > 1000)
                return; // Optimalizace
            // The horizontal length is taken before Normalize below, because afterwards the vector
            // has length 1.
            Vector2 distance = Player.Location - m.Location;
            float error = 10f, vitesse = PROJECTILE_VITESSE;
            float hDistance = Player.BasicAltitude - m.BasicAltitude;
            float xyDistance = distance.Length();
            // Pitch toward the player. A player 1 unit higher at a horizontal distance of 10 gives
            // -atan2(1, 10), about -0.0997 rad.
            float yAngle = -(float)Math.Atan2(hDistance, xyDistance);
            distance.Normalize();
            // With error = 10, each direction component is off by up to ±0.05 before being scaled
            // by PROJECTILE_VITESSE. The damage comes straight from the monster's Strength.
            Projectiles.Add(new Projectile(m.Location + new Vector2(((float)rgen.NextDouble() - .5f) / 6f, ((float)rgen.NextDouble() - .5f) / 6f), PROJECTILE_BASIC_Y +  m.BasicAltitude + ((float)rgen.NextDouble() - .5f) / 6f, new Vector2(distance.X + ((float)rgen.NextDouble() - .5f) / error, distance.Y + ((float)rgen.NextDouble() - .5f) / error) * vitesse, null, null, Matrix.Identity, yAngle, true, m.Strength));
        }

        public void PlaySFX(SoundEffect se, float volume=1.0f)
        {
            // Fire-and-forget playback at pitch 0 and pan 0. The global SFX volume is multiplied
            // by the per-call volume. No instance is returned, so this sound cannot be stopped
            // later.
            se.Play(globalSettings.SFXVolume * volume, 0f, 0f);
        }

        public void StopSFX(SoundEffectInstance sei)
        {
            sei.Stop();
        }

        public void PlaySFX_repetitive(SoundEffect se)
        {
            // The looping instance is stored in level0Mechanical so a caller can hand it to
            // StopSFX. Its volume is fixed here when it is created.
            level0Mechanical = se.CreateInstance();
            level0Mechanical.IsLooped = true;
            level0Mechanical.Volume = globalSettings.SFXVolume;
            level0Mechanical.Play();
        }

        public void SetMusic(SoundEffect music)
        {
            // Stop(false) asks for a non-immediate stop of the previous track before a new looping
            // instance takes its place.
            if (currentMusic != null)
                currentMusic.Stop(false);
            currentMusic = music.CreateInstance();
            currentMusic.Volume = globalSettings.MusicVolume;
            currentMusic.IsLooped = true;
            currentMusic.Play();
        }

        private void PlayUnimportantSoundIfNoCurrent(VoiceDoc vdoc)
        {
            // Once CurrentVoice is set, calls to this method do nothing until CurrentVoice is null
            // again, and the passed voice is dropped.
            if (CurrentVoice == null)
            {
                CurrentVoice = vdoc;
                PlayVoice(CurrentVoice.FSound);
            }
        }

        private void PlaySoundEvenOverCurrent(VoiceDoc vdoc)
        {
            // The old voice is stopped before CurrentVoice is overwritten, because after the
            // assignment the reference to it is gone.
            StopVoice(CurrentVoice);
            CurrentVoice = vdoc;
            PlayVoice(CurrentVoice.FSound);
        }

        public void LoadMusic()
        {
            //Streamstep Music
            soundMusicCalm = Content.Load<SoundEffect>(@"Music\Menu");
            
            //Sound effects
            soundDramaticHigh = Content.Load<SoundEffect>(@"SFX\DRAMATI3");
            soundClick = Content.Load<SoundEffect>(@"SFX\CLICK");
            soundDefeat = Content.Load<SoundEffect>(@"SFX\DRAMATI6");
            soundTeleport = Content.Load<SoundEffect>(@"SFX\TELEPOR3");
            soundMusicPlayer = Content.Load<SoundEffect>(@"SFX\BUTTON3");
            soundNotebook = Content.Load<SoundEffect>(@"SFX\LEAFTHR2");
            soundAmmo = Content.Load<SoundEffect>(@"SFX\CHARGEG3");
            soundCoin = Content.Load<SoundEffect>(@"SFX\PUTPOUCH");
            soundShot = Content.Load<SoundEffect>(@"SFX\MACHINE3");
            soundEnemyDown = Content.Load<SoundEffect>(@"SFX\EXPLOSI2");
            soundDoor = Content.Load<SoundEffect>(@"SFX\MANIPUL3");
            // Same asset as soundMusicPlayer. ContentManager returns its cached instance for a
            // repeated asset name.
            soundQuestComplete = Content.Load<SoundEffect>(@"SFX\BUTTON3");
            soundMotor = Content.Load<SoundEffect>(@"SFX\MOTOR2RE");
            // A new list is built on each call, so loading again does not duplicate the four
            // damage clips.
            soundsPlayerDamage = new List<SoundEffect>();
            soundsPlayerDamage.Add(Content.Load<SoundEffect>(@"SFX\AHH9"));
            soundsPlayerDamage.Add(Content.Load<SoundEffect>(@"SFX\AU"));
            soundsPlayerDamage.Add(Content.Load<SoundEffect>(@"SFX\OPS"));
            soundsPlayerDamage.Add(Content.Load<SoundEffect>(@"SFX\UH3"));
        }
        /// <summary>
        /// Nine anchor positions, nested in the game class, so outside code refers to them as
        /// BrothersForever.TextAlignment.
        /// </summary>
        public enum TextAlignment
        {
            Top, Left, Middle, Right, Bottom, TopLeft, TopRight, BottomLeft, BottomRight
        }
    }
}
