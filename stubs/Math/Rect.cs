// Stand-in for the engine's Rect (UnityEngine), written for this project: only what src/ calls.
namespace UnityEngine
{
    public struct Rect
    {
        private float rx, ry, w, h;

        public Rect(float x, float y, float width, float height)
        {
            rx = x;
            ry = y;
            w = width;
            h = height;
        }

        public float x { get => rx; set => rx = value; }
        public float y { get => ry; set => ry = value; }
        public float width { get => w; set => w = value; }
        public float height { get => h; set => h = value; }

        public Vector2 size
        {
            get => new Vector2(w, h);
            set
            {
                w = value.x;
                h = value.y;
            }
        }

        // Setting min moves the lower corner and keeps max where it was.
        public Vector2 min
        {
            get => new Vector2(rx, ry);
            set
            {
                w += rx - value.x;
                h += ry - value.y;
                rx = value.x;
                ry = value.y;
            }
        }

        // Setting max moves the upper corner and keeps min where it was.
        public Vector2 max
        {
            get => new Vector2(rx + w, ry + h);
            set
            {
                w = value.x - rx;
                h = value.y - ry;
            }
        }

        // With allowInverse a rectangle of negative width or height is tested as its mirror.
        public bool Contains(Vector3 point, bool allowInverse)
        {
            float x0 = rx, x1 = rx + w, y0 = ry, y1 = ry + h;
            if (allowInverse)
            {
                if (x1 < x0) { float t = x0; x0 = x1; x1 = t; }
                if (y1 < y0) { float t = y0; y0 = y1; y1 = t; }
            }
            return point.x >= x0 && point.x < x1 && point.y >= y0 && point.y < y1;
        }

        public override string ToString()
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture,
                "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", rx, ry, w, h);
        }
    }
}
