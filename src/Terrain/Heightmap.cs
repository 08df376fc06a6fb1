/*
 * Holds a square grid of integer heights read from a bitmap's red channel. It returns heights at
 * whole grid positions, and at fractional ones by interpolating over one of the two triangles in
 * each cell.
 */
using System.Drawing;
using System.Drawing.Imaging;

namespace DaltaVia.Terrain
{
    public class HeightMap
    {
        private int mSize = 0;
        private int[] mData = null;

        public int size
        {
            get { return mSize; }
        }
        public int[] data
        {
            get { return mData; }
        }

        public HeightMap()
        {
        }

        /// <summary>
        /// For a non-square image, returns false and leaves any previous data unchanged. Otherwise,
        /// each pixel's red value (0 to 255) is stored row by row at y * size + x.
        /// </summary>
        public bool LoadFromBitmap(string fileName)
        {
            Bitmap b = new Bitmap(fileName);
            if (b.Height != b.Width)
            {
                b.Dispose();
                return false;
            }

            mSize = b.Height;
            mData = new int[mSize * mSize];
            for (int x = 0; x < mSize; x++)
            {
                for (int y = 0; y < mSize; y++)
                {
                    mData[y * mSize + x] = b.GetPixel(x, y).R;
                }
            }
            b.Dispose();
            return true;
        }


        public int GetHeightInt(int x, int y)
        {
            // Coordinates past the right or bottom edge read the edge, so interpolation in the last
            // row and column stays on the terrain. Negative indices are not checked.
            if (x < mSize && y < mSize)
            {
                return mData[y * mSize + x];
            }

            return mData[System.Math.Min(y, mSize - 1) * mSize + System.Math.Min(x, mSize - 1)];
        }

        /// <summary>
        /// Splits each cell along the diagonal from (x1, z0) to (x0, z1) and interpolates on the
        /// plane of whichever triangle holds the point. With corners 10 at (0,0), 20 at (1,0) and
        /// 30 at (0,1), the point (0.25, 0.25) has dx + dy = 0.5, giving 10 + 2.5 + 5 = 17.5.
        /// </summary>
        public float GetHeightFloat(float x, float y)
        {
            float height;
            float xCoord, yCoord;
            float dx;
            float dy;

            int x0 = (int)(x);
            int z0 = (int)(y);
            int x1 = (int)(x) + 1;
            int z1 = (int)(y) + 1;

            xCoord = x - x0;
            yCoord = y - z0;

            // The cell is always one unit wide, so dx and dy equal the fractional parts.
            dx = xCoord / (x1 - x0);
            dy = yCoord / (z1 - z0);

            if ((dx + dy) < 1.0f)
            {
                float e0 = GetHeightInt(x0, z0);
                float e1 = GetHeightInt(x1, z0);
                float e2 = GetHeightInt(x0, z1);

                height = e0 - (e0 - e1) * dx - (e0 - e2) * dy;
            }
            else
            {
                float e0 = GetHeightInt(x1, z0);
                float e1 = GetHeightInt(x0, z1);
                float e2 = GetHeightInt(x1, z1);

                // This is the plane through the three far corners: at dx = dy = 1 it gives the
                // (x1, z1) height, and at dx = 1, dy = 0 the (x1, z0) height.
                height = e1 - e2 + e0 - (e1 - e2) * dx - (e0 - e2) * dy;
            }
            return height;
        }
    }
}
