/*
 * Describes a level pack: its name, image, level count, and a list of LevelInfo entries that carry
 * only level names. Public setters and parameterless constructors let Newtonsoft.Json fill these
 * objects.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input.Touch;
using Newtonsoft.Json;

namespace MatchRemoveGame2NameSpace.Screens.GamePlayScreen
{
    public class LevelPack
    {
        public List<LevelInfo> levels { get; set; }
        public string name { get; set; }
        public string image { get; set; }
        /// <summary>
        /// Kept apart from levels.Count, and nothing here keeps the two equal.
        /// </summary>
        public int levelCount { get; set; }
        
        public LevelPack() { }
    }

    public class LevelInfo
    {
        public string name { get; set; }
    }
}
