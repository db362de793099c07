using TimeLine;

namespace Evrilix
{
    /// <summary>
    /// One subtitle, in milliseconds. It is the block that the timeline draws and edits: start,
    /// length and error stand for the block's Location, Length and Error.
    /// </summary>
    public class Subtitle : TimeLineObject
    {
        public static int MinimumSubtitleLength = 500;

        public int ID;

        public Subtitle(string Text, int start, int length)
            : base(Text, start, length)
        {
            IsSet = true;
        }

        public int start
        {
            get { return Location; }
            set { Location = value; }
        }

        public int length
        {
            get { return Length; }
            set { Length = value; }
        }

        public bool error
        {
            get { return Error; }
            set { Error = value; }
        }
    }
}
