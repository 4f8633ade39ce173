/*
 * Holds a pack's name and image, the two fields LevelPack also has besides its levels.
 */
namespace MatchRemoveGame2NameSpace.Screens.GamePlayScreen
{
    public class PackInfo
    {
        public string name { get; set; }
        public string image { get; set; }
    }
}
