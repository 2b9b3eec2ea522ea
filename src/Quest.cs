/*
 * Holds one quest's id, name, current phase, completion flag and instruction text. The constructor
 * starts Instruction as an empty string instead of null.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;

namespace BrothersForeverNS
{
    public class Quest
    {
        public string Name, Instruction;
        public int Phase;
        public string ID;
        public bool Completed;
        
        public Quest(string id, string name, int phase, bool completed)
        {
            ID = id;
            Name = name;
            Phase = phase;
            Completed = completed;
            Instruction = "";
        }
    }
}
