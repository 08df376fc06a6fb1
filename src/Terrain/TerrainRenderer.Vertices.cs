using System;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

using DaltaVia.PRT;
using DaltaVia.Helpers;

namespace DaltaVia.Terrain
{
	public partial class TerrainRenderer
	{
		/// <summary>
		/// Builds the PRT simulator vertices in the order the index generators use: the grid row by
		/// row, the skirt's top rows and bottom rows (4 sides of size vertices each) and the four
		/// corners of the closing quad. Needs GenerateIndices to have run for CalcVertexNormals.
		/// </summary>
		private void GenerateVertices()
		{
			int size = mHeightMap.size;
			mPRTSimulatorVertices = new PRTSimulatorVertex[mNumPRTVertices];

			// Placed as StaticObjectsRenderer.PlaceObjectOnTerrain places objects: x along the
			// columns, z along the rows, centred on the origin.
			float offset = (size * mParameters.WidthScale) / 2;
			for(int z = 0; z < size; z++)
			{
				for(int x = 0; x < size; x++)
				{
					mPRTSimulatorVertices[z * size + x].Position = new Vector3(x * mParameters.WidthScale - offset,
						mHeightMap.GetHeightInt(x, z) * mParameters.HeightScale, z * mParameters.WidthScale - offset);
				}
			}

			// The skirt walks the border (z = 0, x = size-1, z = size-1, x = 0) so its faces point
			// outwards; the top row is the border itself, the bottom row the border at height 0.
			int[] sideStart = { 0, size - 1, size * size - 1, (size - 1) * size };
			int[] sideStep = { 1, size, -1, -size };
			Vector3[] sideNormal = { new Vector3(0, 0, -1), new Vector3(1, 0, 0), new Vector3(0, 0, 1), new Vector3(-1, 0, 0) };
			int top = size * size;
			int bottom = top + 4 * size;
			for(int side = 0; side < 4; side++)
			{
				for(int i = 0; i < size; i++)
				{
					Vector3 position = mPRTSimulatorVertices[sideStart[side] + i * sideStep[side]].Position;
					mPRTSimulatorVertices[top].Position = position;
					mPRTSimulatorVertices[top].Normal = sideNormal[side];
					position.Y = 0.0f;
					mPRTSimulatorVertices[bottom].Position = position;
					mPRTSimulatorVertices[bottom].Normal = sideNormal[side];
					top++;
					bottom++;
				}
			}

			// The closing quad joins the grid's corners at height 0, facing down.
			int[] corners = { 0, size - 1, (size - 1) * size, size * size - 1 };
			for(int i = 0; i < 4; i++)
			{
				Vector3 position = mPRTSimulatorVertices[corners[i]].Position;
				position.Y = 0.0f;
				mPRTSimulatorVertices[bottom + i].Position = position;
				mPRTSimulatorVertices[bottom + i].Normal = new Vector3(0, -1, 0);
			}

			CalcVertexNormals();
		}

		/// <summary>
		/// Cuts the grid into tiles of TileSize cells, each with TileSize+1 vertices per side in the
		/// order BuildRenderablePRTObject reads them, and its bounding box for culling.
		/// </summary>
		private void GenerateTileVertices()
		{
			int tiles = (mHeightMap.size - 1) / mParameters.TileSize;
			mTerrainTiles = new TerrainTile[tiles * tiles];

			int t = 0;
			for(int row = 0; row < tiles; row++)
			{
				for(int col = 0; col < tiles; col++)
				{
					mTerrainTiles[t].TileStdVertices = new StdVertex[mNumTileVertices];
					AABB box = new AABB();
					int v = 0;
					for(int k = 0; k <= mParameters.TileSize; k++)
					{
						for(int l = 0; l <= mParameters.TileSize; l++)
						{
							int z = row * mParameters.TileSize + k;
							int x = col * mParameters.TileSize + l;
							Vector3 position = mPRTSimulatorVertices[z * mHeightMap.size + x].Position;
							mTerrainTiles[t].TileStdVertices[v].Position = position;
							mTerrainTiles[t].TileStdVertices[v].Normal = mPRTSimulatorVertices[z * mHeightMap.size + x].Normal;
							// The texture coordinates span the whole terrain once.
							mTerrainTiles[t].TileStdVertices[v].TexCoord = new Vector2((float)x / (mHeightMap.size - 1), (float)z / (mHeightMap.size - 1));

							if(v == 0)
								box.Min = box.Max = position;
							box.Min = Vector3.Minimize(box.Min, position);
							box.Max = Vector3.Maximize(box.Max, position);
							v++;
						}
					}
					mTerrainTiles[t].TileBoundingBox = box;
					t++;
				}
			}
		}

		/// <summary>
		/// Stream 0 holds the standard vertex, stream 1 the SH coefficients as CreatePRTBuffers
		/// writes them: four floats per element, as texture coordinates 1, 2, ...
		/// </summary>
		private VertexElement[] GetPRTVertexDeclarationElements()
		{
			// The standard elements without their end marker.
			VertexElement[] stdElements = StdVertex.VertexElements;
			int numStdElements = stdElements.Length - 1;
			int numCoefficientElements = mTilePRTVertexSize / (4 * sizeof(float));

			VertexElement[] elements = new VertexElement[numStdElements + numCoefficientElements + 1];
			Array.Copy(stdElements, elements, numStdElements);
			for(int i = 0; i < numCoefficientElements; i++)
			{
				elements[numStdElements + i] = new VertexElement(1, (short)(i * 4 * sizeof(float)), DeclarationType.Float4,
					DeclarationMethod.Default, DeclarationUsage.TextureCoordinate, (byte)(i + 1));
			}
			elements[elements.Length - 1] = VertexElement.VertexDeclarationEnd;

			return elements;
		}
	}
}
