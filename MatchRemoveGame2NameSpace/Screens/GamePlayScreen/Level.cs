/*
 * Holds one level's matches, floors, static and moving objects and diamonds, along with its name,
 * bronze, silver and gold targets, and timer.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input.Touch;

namespace MatchRemoveGame2NameSpace.Screens.GamePlayScreen
{
    public class Level
    {
        /// <summary>
        /// The constructor assigns nothing, so each list stays null until it is set.
        /// </summary>
        public List<Match> matches { get; set; }
        public List<Floor> floors { get; set; }
        public List<StaticObject> objects { get; set; }
        public List<MovingObject> movingObjects { get; set; }
        public List<Diamond> diamonds { get; set; }

        public string name { get; set; }
        public int bronzeTarget { get; set; }
        public int silverTarget { get; set; }
        public int goldTarget { get; set; }
        public int timer { get; set; }


        public Level() { }
    }
}
