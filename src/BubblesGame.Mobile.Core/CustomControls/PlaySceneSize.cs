/*
 * Width and height of the play scene, stored as doubles in a mutable struct.
 */
namespace BubblesGame.Mobile.Core.CustomControls
{
    public struct PlaySceneSize
    {
        public double Width { get; set; }

        public double Height { get; set; }
    }
}
