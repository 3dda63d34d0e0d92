/*
 * A width and height pair with get-only properties, set only by the constructor.
 */
namespace IEULite
{
    public class IEU_Resolution
    {
        public IEU_Resolution(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public int width { get; }
        public int height { get; }
    }
}
