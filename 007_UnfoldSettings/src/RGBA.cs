/*
 * Holds a colour as four integer channels with settable properties and no range checks, so values
 * outside 0 to 255 are kept as given.
 */
namespace UnfoldSettings
{
    public class RGBA 
    {
        private int r;
        private int g;
        private int b;
        private int a;

        public RGBA(int red, int green, int blue, int alpha)
        {
            this.r = red;
            this.g = green;
            this.b = blue;
            this.a = alpha;
        }

        /// <summary>
        /// Omitting alpha sets it to 255, fully opaque on the usual 0 to 255 scale; the other
        /// channels are copied unchanged.
        /// </summary>
        public RGBA(int red, int green, int blue)
        {
            this.r = red;
            this.g = green;
            this.b = blue;
            this.a = 255;
        }

        public int R
        {
            get { return r; }
            set { r = value; }
        }

        public int G
        {
            get { return g; }
            set { g = value; }
        }

        public int B
        {
            get { return b; }
            set { b = value; }
        }

        public int A
        {
            get { return a; }
            set { a = value; }
        }
    }
}
