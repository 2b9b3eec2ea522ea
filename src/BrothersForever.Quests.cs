using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace BrothersForeverNS
{
    public partial class BrothersForever : Microsoft.Xna.Framework.Game
    {
        #region Voices

        /// <summary>
        /// Creates the sound system (the stand-in's: FMOD Ex's Factory refuses every 64-bit process) and the player's quips.
        /// </summary>
        private void InitializeVoices()
        {
            if (FMOD.Factory.System_Create(ref fSystem) != FMOD.RESULT.OK)
                fSystem = new FMOD.System();
            fSystem.init(32, FMOD.INITFLAGS.NORMAL, IntPtr.Zero);

            string hero = ii("Hero", "Hrdina");
            voicebankDoh = new List<VoiceDoc> { Voice("quip_short", hero, ii("Ouch!", "Au!")), Voice("quip_short", hero, ii("That hurt!", "To bolelo!")) };
            voicebankOutOfAmmo = new List<VoiceDoc> { Voice("quip_long", hero, ii("I'm out of ammo!", "Došly mi náboje!")) };
            voicebankHit = new List<VoiceDoc> { Voice("quip_short", hero, ii("Got you!", "Mám tě!")), Voice("quip_short", hero, ii("Take that!", "Tady máš!")) };
            voicebankDeath = new List<VoiceDoc> { Voice("quip_long", hero, ii("Not again...", "Už zase...")) };
            voicebankChestOpen = new List<VoiceDoc> { Voice("quip_long", hero, ii("Let's see what's inside.", "Copak je uvnitř?")) };
            voicebankLevelUp = new List<VoiceDoc> { Voice("quip_long", hero, ii("I feel stronger!", "Cítím se silnější!")) };
        }

        private VoiceDoc Voice(string file, string speaker, string line)
        {
            return new VoiceDoc(new FSound("./Data/Voices/" + file + ".wav"), new Subtitle(speaker, line));
        }

        public void PlayVoice(FSound sound)
        {
            if (sound.Sound == null)
                fSystem.createSound(sound.Filename, FMOD.MODE.DEFAULT, ref sound.Sound);
            if (fSystem.playSound(FMOD.CHANNELINDEX.FREE, sound.Sound, false, ref sound.Channel) == FMOD.RESULT.OK)
                sound.Channel.setVolume(globalSettings.VoiceVolume);
        }

        public void StopVoice(VoiceDoc voice)
        {
            if (voice != null && voice.FSound.Channel != null)
                voice.FSound.Channel.stop();
        }

        #endregion

        #region Dialogues

        private DialogueNode Option(DialogueNode parent, string paraphrase, VoiceDoc answer, string conditionType = null, string conditionParameter = null, string specialAction = null)
        {
            DialogueNode node = parent.AddOption(answer == null ? new DialogueNode(paraphrase) : new DialogueNode(paraphrase, answer));
            node.ConditionType = conditionType;
            node.ConditionParameter = conditionParameter;
            node.SpecialAction = specialAction;
            return node;
        }

        private void CreateDialoguePersons()
        {
            DialoguePersons.Clear();

            string th = ii("Townhaller", "Radní");
            DialogueNode hall = new DialogueNode("", Voice("talk_short", th, ii("Welcome to the Town Hall of Streamstep. We keep some ammunition for our defenders.", "Vítejte na radnici Potokroku. Pro naše obránce tu máme nějaké náboje.")));
            hall.SpecialAction = "TOWNHALLAMMO";
            Option(hall, ii("Is there any work for me?", "Máte pro mě nějakou práci?"), Voice("talk_long", th, ii("Thieves stole our Silver Chalice and hid it in the Abandoned Temple south of the town. Bring it back and you will be rewarded.", "Zloději ukradli náš stříbrný kalich a ukryli ho v Opuštěném chrámu na jihu. Přineste ho zpět a budete odměněn.")), "QUESTUNKNOWN", "CHALICE", "GIVEQUEST CHALICE");
            Option(hall, ii("I have brought the Silver Chalice.", "Přinesl jsem stříbrný kalich."), Voice("talk_short", th, ii("Our chalice! Streamstep thanks you. Here is your reward.", "Náš kalich! Potokrok vám děkuje. Tady je vaše odměna.")), "QUESTPROGRESS", "CHALICE 2", "FINISHQUEST CHALICE");
            Option(hall, ii("Tell me about Streamstep.", "Povězte mi o Potokroku."), Voice("talk_long", th, ii("Streamstep is a quiet town by the stream. Since monsters came out of the old temple, nobody goes south.", "Potokrok je klidné město u potoka. Od té doby, co ze starého chrámu vylezly příšery, nikdo nechodí na jih.")), "ONETIME", "TOWNHALL_STORY");
            Option(hall, ii("Goodbye.", "Na shledanou."), Voice("quip_short", th, ii("Farewell.", "Sbohem."))).AfterVoiceDocEndDialogue = true;
            DialoguePersons.Add("Townhaller", new DialoguePerson(th, imgNPC_Townhaller));
            DialoguePersons["Townhaller"].Dialogues.Add(hall);

            string gf = ii("Goldfisher", "Rybář");
            DialogueNode fish = new DialogueNode("", Voice("talk_short", gf, ii("Hello, stranger. Goldfish are my passion.", "Dobrý den, cizinče. Zlaté rybky jsou má vášeň.")));
            Option(fish, ii("Can I help you with something?", "Mohu vám s něčím pomoci?"), Voice("talk_long", gf, ii("Bring me a goldfish, please. The shop on the square sells them.", "Přineste mi prosím zlatou rybku. Prodávají je v obchodě na náměstí.")), "QUESTUNKNOWN", "GOLDFISH", "GIVEQUEST GOLDFISH");
            Option(fish, ii("About the goldfish...", "Co se týče té zlaté rybky..."), null, "QUESTPROGRESS", "GOLDFISH 0", "GOLDFISH");
            Option(fish, ii("Goodbye.", "Na shledanou."), Voice("quip_short", gf, ii("Bye.", "Ahoj."))).AfterVoiceDocEndDialogue = true;
            DialoguePersons.Add("Goldfisher", new DialoguePerson(gf, imgNPC_Goldfisher));
            DialoguePersons["Goldfisher"].Dialogues.Add(fish);

            string rd = ii("Riddler", "Hádankář");
            DialogueNode riddler = new DialogueNode("", Voice("talk_short", rd, ii("Ah, a visitor! Riddles are my life.", "Á, návštěva! Hádanky jsou můj život.")));
            Option(riddler, ii("Do you have a task for me?", "Máte pro mě úkol?"), Voice("talk_long", rd, ii("The chests in the Abandoned Temple are locked by riddles. Solve one and come to tell me.", "Truhly v Opuštěném chrámu jsou zamčené hádankami. Vyřešte jednu a přijďte mi to říct.")), "QUESTUNKNOWN", "RIDDLE", "GIVEQUEST RIDDLE");
            Option(riddler, ii("I have solved a riddle chest.", "Vyřešil jsem hádanku truhly."), Voice("talk_short", rd, ii("Splendid! A sharp mind deserves a reward.", "Skvělé! Bystrá mysl si zaslouží odměnu.")), "QUESTPROGRESS", "RIDDLE 1", "FINISHQUEST RIDDLE");
            DialogueNode sphinx = Option(riddler, ii("Tell me a riddle.", "Řekněte mi hádanku."), Voice("talk_long", rd, ii("What walks on four legs in the morning, on two at noon and on three in the evening?", "Co chodí ráno po čtyřech, v poledne po dvou a večer po třech?")), "ONETIME", "RIDDLER_SPHINX");
            Option(sphinx, ii("A man.", "Člověk."), Voice("talk_short", rd, ii("Right! You are wiser than you look.", "Správně! Jste moudřejší, než vypadáte."))).AfterVoiceDocReturnToMain = true;
            Option(sphinx, ii("A dog.", "Pes."), Voice("talk_short", rd, ii("Wrong! It is a man, of course.", "Špatně! Je to přece člověk."))).AfterVoiceDocReturnToMain = true;
            Option(riddler, ii("Goodbye.", "Na shledanou."), Voice("quip_short", rd, ii("Think well!", "Přemýšlejte!"))).AfterVoiceDocEndDialogue = true;
            DialoguePersons.Add("Riddler", new DialoguePerson(rd, imgNPC_Riddler));
            DialoguePersons["Riddler"].Dialogues.Add(riddler);
        }

        public void EffectDialogueSpecialAction(string action)
        {
            string[] words = action.Split(' ');
            switch (words[0])
            {
                case "TOWNHALLAMMO":
                    if (Player.Ammo < MINIMUM_TOWNHALL_AMMO_LEVEL)
                    {
                        Player.Ammo = MINIMUM_TOWNHALL_AMMO_LEVEL;
                        PlaySFX(soundAmmo);
                        Overhead(ii("Ammo refilled to ", "Náboje doplněny na ") + MINIMUM_TOWNHALL_AMMO_LEVEL, Color.Lime);
                    }
                    break;
                case "GIVEQUEST":
                    Quest q = new Quest(words[1], GetQuestName(words[1]), 0, false);
                    q.Instruction = GetQuestInstruction(words[1], 0);
                    Player.Quests.Add(q);
                    HighOverheadQueue.Add(new HighOverhead(ii("New quest: ", "Nový úkol: ") + q.Name));
                    PlaySFX(soundQuestComplete);
                    break;
                case "FINISHQUEST":
                    FinishQuest(words[1]);
                    break;
                case "GOLDFISH":
                    string gf = DialoguePersons["Goldfisher"].Name;
                    if (Player.Inventory.Items.Exists(i => i.Name == Item.Goldfish.Name))
                    {
                        VoiceQueue.Add(Voice("talk_short", gf, ii("A goldfish! How beautiful. Take this for your trouble.", "Zlatá rybka! Ta je krásná. Vezměte si tohle za vaši námahu.")));
                        FinishQuest("GOLDFISH");
                    }
                    else
                    {
                        VoiceQueue.Add(Voice("talk_short", gf, ii("But you have no goldfish! Come back when you have one.", "Ale vy žádnou zlatou rybku nemáte! Vraťte se, až nějakou budete mít.")));
                    }
                    break;
            }
        }

        #endregion

        #region Quests

        private void FinishQuest(string id)
        {
            int gold = 150, xp = 40;
            if (id == "CHALICE")
            {
                Player.Inventory.RemoveOne(Item.SilverChalice);
                gold = 300;
                xp = 60;
            }
            if (id == "GOLDFISH")
            {
                Player.Inventory.RemoveOne(Item.Goldfish);
                gold = 200;
                xp = 30;
            }
            QuestAdvancePhase(id);
            Player.GetQuest(id).Completed = true;
            GrantPlayerGold(gold);
            Player.XP += xp;
            Overhead("+ " + xp + " XP", Color.Orange);
        }

        public void QuestAdvancePhase(string id)
        {
            Quest q = Player.GetQuest(id);
            q.Phase++;
            q.Instruction = GetQuestInstruction(id, q.Phase);
            HighOverheadQueue.Add(new HighOverhead(q.Name + ": " + q.Instruction));
            PlaySFX(soundQuestComplete);
        }

        public string GetQuestName(string id)
        {
            switch (id)
            {
                case "CHALICE": return ii("The Silver Chalice", "Stříbrný kalich");
                case "GOLDFISH": return ii("A Goldfish", "Zlatá rybka");
                case "RIDDLE": return ii("The Riddle Chest", "Truhla s hádankou");
                default: return id;
            }
        }

        public string GetQuestInstruction(string id, int phase)
        {
            switch (id + " " + phase)
            {
                case "CHALICE 0": return ii("Find the Abandoned Temple south of the town.", "Najděte Opuštěný chrám na jih od města.");
                case "CHALICE 1": return ii("Find the Silver Chalice in the Abandoned Temple.", "Najděte v Opuštěném chrámu stříbrný kalich.");
                case "CHALICE 2": return ii("Return the Silver Chalice to the Town Hall.", "Vraťte stříbrný kalich na radnici.");
                case "GOLDFISH 0": return ii("Bring a goldfish to the Goldfisher. The shop sells them.", "Přineste rybáři zlatou rybku. Prodávají je v obchodě.");
                case "RIDDLE 0": return ii("Solve a riddle chest in the Abandoned Temple.", "Vyřešte hádanku truhly v Opuštěném chrámu.");
                case "RIDDLE 1": return ii("Tell the Riddler that you solved a riddle.", "Řekněte hádankáři, že jste vyřešil hádanku.");
                default: return ii("Completed.", "Splněno.");
            }
        }

        #endregion

        #region Progression

        public void GrantPlayerGold(int gold)
        {
            Player.Gold += gold;
            Overhead("+ " + gold + ii(" gold", " zl"), Color.Yellow);
            PlaySFX(soundCoin);
        }

        public void LevelUp()
        {
            Player.GrowthPoints += Player.Level + 1;
            Player.Level++;
            Player.NewLevelXP += 100 * Player.Level;
            Player.HP = Player.MaxHP;
            Player.Ammo += 50;
            GrantPlayerGold(50 * Player.Level);
            HighOverheadQueue.Add(new HighOverhead(ii("Level ", "Úroveň ") + Player.Level));
            if (globalSettings.HlaskyFrequency > HlaskyFrequencies.None_Level1)
                PlayUnimportantSoundIfNoCurrent(voicebankLevelUp[rgen.Next(0, voicebankLevelUp.Count)]);
        }

        public string Skill_GetName(Skill skill)
        {
            switch (skill)
            {
                case Skill.Health: return ii("Health", "Zdraví");
                case Skill.Damage: return ii("Damage", "Poškození");
                default: return "";
            }
        }

        public string Skill_GetDescription(Skill skill)
        {
            switch (skill)
            {
                case Skill.Health: return ii("Each level raises your maximum hitpoints by one.", "Každá úroveň zvýší vaše maximální zdraví o jedna.");
                case Skill.Damage: return ii("Each level raises the damage of your projectiles by a tenth of your weapon's damage.", "Každá úroveň zvýší poškození vašich střel o desetinu poškození vaší zbraně.");
                default: return "";
            }
        }

        #endregion
    }
}
