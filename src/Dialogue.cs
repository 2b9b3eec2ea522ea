/*
 * Data for conversations and riddles. A DialoguePerson holds a face and a list of top-level
 * DialogueNodes. Each node carries the player's paraphrase, the VoiceDocs it plays and its
 * Options, which link back through ParentDialogue when added with AddOption. A VoiceDoc pairs an
 * FSound with its subtitles, and FSound holds the FMOD sound and channel. Riddle stores a question
 * with its answers, and SLevel keeps a level's string variables, such as the "1" flags
 * S0_CheckDoorUnlock reads.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;

namespace BrothersForeverNS
{
    public class DialoguePerson
    {
        public string Name;
        public Texture2D Face;
        public List<DialogueNode> Dialogues = new List<DialogueNode>();
        public int ActiveDialogue;

        public DialoguePerson(string name, Texture2D face)
        {
            Name = name;
            Face = face;
        }
    }

    public class DialogueNode
    {
        public string Paraphrase;
        public List<VoiceDoc> VoiceDocuments = new List<VoiceDoc>();
        public List<DialogueNode> Options = new List<DialogueNode>();
        public DialogueNode ParentDialogue;
        public string SpecialAction;
        public string ConditionType;
        public string ConditionParameter;
        public bool AfterVoiceDocEndDialogue;
        public bool AfterVoiceDocReturnToMain;

        public DialogueNode(string paraphrase, params VoiceDoc[] voiceDocuments)
        {
            Paraphrase = paraphrase;
            // The params array lets a node be built with any number of voice documents, or none.
            VoiceDocuments.AddRange(voiceDocuments);
        }

        /// <summary>
        /// Adds an answer the player may choose and returns it.
        /// </summary>
        public DialogueNode AddOption(DialogueNode option)
        {
            // The parent link lets the tree be walked upward. Returning the option lets a caller
            // add that option's own options in the same expression.
            option.ParentDialogue = this;
            Options.Add(option);
            return option;
        }
    }

    public class VoiceDoc
    {
        public FSound FSound;
        public List<Subtitle> Subtitles = new List<Subtitle>();
        public DateTime VoiceStarted;

        public VoiceDoc(FSound fsound, params Subtitle[] subtitles)
        {
            FSound = fsound;
            Subtitles.AddRange(subtitles);
        }
    }

    public class Subtitle
    {
        public string Speaker;
        public string Line;
        public TimeSpan StartAt;
        /// <summary>TimeSpan.Zero: to the end of the voice.</summary>
        public TimeSpan EndAt;

        public Subtitle(string speaker, string line)
        {
            Speaker = speaker;
            Line = line;
        }
    }

    /// <summary>
    /// A voice file and the channel it plays on.
    /// </summary>
    public class FSound
    {
        public string Filename;
        public FMOD.Sound Sound;
        public FMOD.Channel Channel;

        public FSound(string filename)
        {
            Filename = filename;
        }

        public bool IsPlaying
        {
            get
            {
                // With no channel the sound was never started, so it reports false.
                bool playing = false;
                if (Channel != null)
                    Channel.isPlaying(ref playing);
                return playing;
            }
        }
    }

    public class Riddle
    {
        public int ID;
        public string Question;
        public string[] Answers;
        /// <summary>1 to 4, as the riddle popup's button tags.</summary>
        public int RightAnswer;

        public Riddle(int id, string question, int rightAnswer, params string[] answers)
        {
            ID = id;
            Question = question;
            RightAnswer = rightAnswer;
            // Answers keep the given order; OpenRiddleDialogue reads the first four.
            Answers = answers;
        }
    }

    public class SLevel
    {
        public string ID;
        public Dictionary<string, string> Variables = new Dictionary<string, string>();
    }
}
