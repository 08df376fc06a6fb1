using System;
using Microsoft.DirectX;

namespace DaltaVia.Skydome
{
    public partial class SkydomeRenderer
    {
        /// <summary>Generates the dome's rings from the zenith (ring 0) down to the horizon, SkydomeSegments
        /// vertices each, and the four vertices of the sun quad
        /// </summary>
        private void GenerateVertices()
        {
            mVertices = new SkydomeVertex[mNumVertices];
            int vertexCount = 0;

            for (int i = 0; i <= mParameters.SkydomeRings; i++)
            {
                // Angle from the zenith; V runs from the sky map's top row (zenith) to its bottom
                // row (horizon).
                double ringAngle = (Math.PI / 2.0) * i / mParameters.SkydomeRings;

                for (int j = 0; j < mParameters.SkydomeSegments; j++)
                {
                    // Going round from +Z towards +X makes the triangles of GenerateIndices face
                    // the inside of the dome. The height is flattened by SkydomeHeightScale.
                    double segmentAngle = (2.0 * Math.PI) * j / mParameters.SkydomeSegments;
                    mVertices[vertexCount].Position = new Vector3(
                        (float)(mParameters.SkydomeRadius * Math.Sin(ringAngle) * Math.Sin(segmentAngle)),
                        (float)(mParameters.SkydomeRadius * mParameters.SkydomeHeightScale * Math.Cos(ringAngle)),
                        (float)(mParameters.SkydomeRadius * Math.Sin(ringAngle) * Math.Cos(segmentAngle)));
                    mVertices[vertexCount].TexCoord = new Vector2((float)j / mParameters.SkydomeSegments,
                        (float)i / mParameters.SkydomeRings);
                    vertexCount++;
                }
            }

            // The sun sits on the dome at +Z until RenderShared rotates it by yaw and pitch; the
            // corners, in strip order top left, top right, bottom left, bottom right, are offset
            // from the centre by half the sun size in view space.
            float halfSize = (float)(mParameters.SunSize / 2.0);
            mSunVertices = new SunVertex[mNumSunVertices];
            for (int i = 0; i < mNumSunVertices; i++)
            {
                mSunVertices[i].CenterPosition = new Vector3(0.0f, 0.0f, (float)mParameters.SkydomeRadius);
                mSunVertices[i].BillboardOffset = new Vector2((i % 2 == 0) ? -halfSize : halfSize, (i < 2) ? halfSize : -halfSize);
                mSunVertices[i].TexCoord = new Vector2(i % 2, i / 2);
            }
        }
    }
}
