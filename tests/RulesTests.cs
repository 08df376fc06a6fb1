/*
 * Checks single rules of the game's parts through their public members: parameter files, camera
 * paths, culling, height maps, transfer, lights, sky, particles, object transforms, water and the
 * readers for objects and emitters. Small inputs are written as XML or PNG files into the temp
 * folder, and the shipped level data is only read; the water files are copied before one is
 * edited. Device-bound parts get a Framework whose device is created after the part, and two tests
 * destroy and recreate the device to check that the level's content comes back exactly once.
 */
using System;
using System.Drawing;
using System.IO;
using Xunit;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.Samples.DirectX.UtilityToolkit;

using DaltaVia.Game;
using DaltaVia.GUI;
using DaltaVia.Helpers;
using DaltaVia.Objects;
using DaltaVia.Particles;
using DaltaVia.PRT;
using DaltaVia.Skydome;
using DaltaVia.Terrain;
using DaltaVia.Water;

namespace DaltaVia.Tests
{
	/// <summary>
	/// The rules, branches and error paths that the jobs rest on, each through public members.
	/// </summary>
	public class RulesTests
	{
		private const string cLevelPath = "Data/Levels/Demolevel/";

		public RulesTests()
		{
			Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
		}

		private static string TempFile(string name)
		{
			// Names are fixed, so each run overwrites the previous run's files; the assembly-wide
			// setting that turns off parallel runs keeps two tests from sharing one at once.
			return Path.Combine(Path.GetTempPath(), "daltavia-" + name);
		}

		private static void AssertNear(Vector3 expected, Vector3 actual)
		{
			// Vectors match when the distance between them is under 0.001.
			Assert.True((expected - actual).Length() < 1e-3f, "expected " + expected + ", got " + actual);
		}

		[Fact]
		public void MainMenuParametersSavedAndLoadedBackKeepTheirValues()
		{
			string file = TempFile("MainMenu.xml");
			// The shipped menu file is saved to the temp folder and loaded back, and a sample of
			// fields from each kind is compared.
			MainMenuParameters shipped = new MainMenuParameters("Data/GUI/MainMenu.xml");
			shipped.SaveToFile(file);
			MainMenuParameters loaded = new MainMenuParameters(file);

			Assert.Equal(shipped.titlePos.X, loaded.titlePos.X);
			Assert.Equal(shipped.subtitlePos.Y, loaded.subtitlePos.Y);
			Assert.Equal(shipped.demoShortcut, loaded.demoShortcut);
			Assert.Equal(shipped.exitString, loaded.exitString);
			Assert.Equal(shipped.menuFont.fontHeight, loaded.menuFont.fontHeight);
		}

		private static CameraControl CameraPath(float firstSpeed)
		{
			// Both camera paths in the test share this file, so the test relies on CameraControl
			// reading it when it is constructed.
			string file = TempFile("camera.xml");
			File.WriteAllText(file, "<cameraControl>" +
				Point(0, 10, 0, firstSpeed) + Point(100, 10, 0, 1) + Point(200, 10, 0, 1) + "</cameraControl>");
			return new CameraControl(file);
		}

		private static string Point(float x, float y, float z, float speed)
		{
			// Only whole numbers are passed, so the text has no decimal separator that depends on
			// the culture.
			return "<controlPoint><posX>" + x + "</posX><posY>" + y + "</posY><posZ>" + z + "</posZ>" +
				"<lookAtX>0</lookAtX><lookAtY>0</lookAtY><lookAtZ>50</lookAtZ><speed>" + speed + "</speed></controlPoint>";
		}

		[Fact]
		public void CameraStartsOnTheFirstPointJumpsOnSpeedMinusOneAndRestsOnTheLast()
		{
			GameCamera camera = new GameCamera();

			CameraControl normal = CameraPath(1);
			// A zero step leaves the eye on the first point.
			normal.Update(camera, 0.0f);
			AssertNear(new Vector3(0, 10, 0), camera.EyeLocation);

			CameraControl jumping = CameraPath(-1);
			// A speed of -1 on the first point makes the path jump straight to the second, at x =
			// 100.
			jumping.Update(camera, 0.0f);
			AssertNear(new Vector3(100, 10, 0), camera.EyeLocation);

			// Twenty one-second steps run past the end of the three-point path, and the eye is
			// expected to stay on its last point.
			for (int i = 0; i < 20; i++)
				normal.Update(camera, 1.0f);
			AssertNear(new Vector3(200, 10, 0), camera.EyeLocation);
		}

		[Fact]
		public void FrustumCullsBoxesOutsideStraddlingAndInside()
		{
			ViewFrustum frustum = new ViewFrustum();
			// The eye sits at the origin looking along +Z, with a 45 degree field of view, aspect
			// 1 and planes at 0.1 and 1000.
			Matrix view = Matrix.LookAtLH(new Vector3(0, 0, 0), new Vector3(0, 0, 1), new Vector3(0, 1, 0));
			frustum.UpdateFrustum(view * Matrix.PerspectiveFovLH((float)Math.PI / 4, 1.0f, 0.1f, 1000.0f));

			AABB box = new AABB();
			// The box at z -20 to -10 lies behind the eye; the one at -5 to 5 crosses the near
			// plane; at z = 10 the frustum's half-width is 10 · tan 22.5° ≈ 4.14, so a box of
			// half-width 1 from 10 to 20 lies fully inside.
			box.Min = new Vector3(-1, -1, -20);
			box.Max = new Vector3(1, 1, -10);
			Assert.Equal(ViewFrustum.Visibility.NotVisible, frustum.CullAABB(box));
			box.Min = new Vector3(-1, -1, -5);
			box.Max = new Vector3(1, 1, 5);
			Assert.Equal(ViewFrustum.Visibility.PartlyVisible, frustum.CullAABB(box));
			box.Min = new Vector3(-1, -1, 10);
			box.Max = new Vector3(1, 1, 20);
			Assert.Equal(ViewFrustum.Visibility.FullyVisible, frustum.CullAABB(box));

			Assert.Equal(ViewFrustum.Visibility.NotVisible, frustum.CullSphere(new Vector3(0, 0, -10), 1.0f));
			Assert.Equal(ViewFrustum.Visibility.FullyVisible, frustum.CullSphere(new Vector3(0, 0, 10), 1.0f));
		}

		private static string SaveBitmap(string name, int width, int height, int[] reds)
		{
			string file = TempFile(name);
			using (Bitmap bitmap = new Bitmap(width, height))
			{
				// Pixels are filled row by row, and only the red channel carries the height.
				for (int i = 0; i < reds.Length; i++)
					bitmap.SetPixel(i % width, i / width, Color.FromArgb(reds[i], 0, 0));
				bitmap.Save(file, System.Drawing.Imaging.ImageFormat.Png);
			}
			return file;
		}

		[Fact]
		public void HeightMapRefusesNonSquareImagesAndInterpolatesAcrossTheCellDiagonal()
		{
			HeightMap map = new HeightMap();
			Assert.False(map.LoadFromBitmap(SaveBitmap("wide.png", 3, 2, new int[6])));
			Assert.Null(map.data);

			// The pixels give heights 0 and 100 on row 0 and 200 and 40 on row 1. At (0.25, 0.25)
			// that is 0 + 0.25 · 100 + 0.25 · 200 = 75, and at (0.75, 0.75) it is 40 + 0.25 · (200
			// − 40) + 0.25 · (100 − 40) = 95.
			Assert.True(map.LoadFromBitmap(SaveBitmap("square.png", 2, 2, new int[] { 0, 100, 200, 40 })));
			Assert.Equal(100, map.GetHeightInt(1, 0));
			// (0.25, 0.25) lies in the upper-left triangle of heights 0, 100 and 200.
			Assert.Equal(75.0f, map.GetHeightFloat(0.25f, 0.25f), 3);
			// (0.75, 0.75) lies in the lower-right triangle of heights 100, 200 and 40.
			Assert.Equal(95.0f, map.GetHeightFloat(0.75f, 0.75f), 3);
			// In the last column the right neighbour lies past the edge and reads as the edge.
			Assert.Equal(100.0f, map.GetHeightFloat(1.5f, 0.0f), 3);
		}

		private static PRTSimulatorVertex Vertex(float x, float y, float z, float ny)
		{
			PRTSimulatorVertex v = new PRTSimulatorVertex();
			v.Position = new Vector3(x, y, z);
			// Only the Y component of the normal is set: 1 for the floor facing up, -1 for the
			// roof facing down.
			v.Normal = new Vector3(0, ny, 0);
			return v;
		}

		/// <summary>A floor at y = 0 from x = -10 to 10 with a roof at y = 1 over x = 4..10.</summary>
		private static PRTObject FloorWithRoof(string file)
		{
			// Vertices 4 (open, at x = -8) and 5 (under the roof, at x = 8) belong to no triangle
			// and serve only as sample points for the transfer.
			PRTSimulatorVertex[] vertices = {
				Vertex(-10, 0, -10, 1), Vertex(10, 0, -10, 1), Vertex(-10, 0, 10, 1), Vertex(10, 0, 10, 1),
				Vertex(-8, 0, 0, 1), Vertex(8, 0, 0, 1),
				Vertex(4, 1, -10, -1), Vertex(10, 1, -10, -1), Vertex(4, 1, 10, -1), Vertex(10, 1, 10, -1) };
			// The first two triangles form the floor and the last two the roof.
			int[] indices = { 0, 2, 1, 1, 2, 3, 6, 7, 8, 7, 9, 8 };
			PRTObject.PRTSubObject sub = new PRTObject.PRTSubObject();
			sub.Indices = indices;
			return new PRTObject(file, vertices, indices, new PRTObject.PRTSubObject[] { sub }, true, true);
		}

		[Fact]
		public void TransferDarkensShadowedVerticesAndRefusesCoefficientFilesOfAnotherSize()
		{
			// The expected band counts: 7 goes down to 6, 5 down to 4, and 0 up to 2.
			Assert.Equal(6, PRTTransportSimulator.CheckNumBands(7));
			Assert.Equal(4, PRTTransportSimulator.CheckNumBands(5));
			Assert.Equal(2, PRTTransportSimulator.CheckNumBands(0));

			string file = TempFile("floor.prt");
			File.Delete(file);
			PRTObject floor = FloorWithRoof(file);
			PRTTransportSimulator simulator = new PRTTransportSimulator(20, 4, 0.01f);
			simulator.AddPRTObject(floor);
			simulator.CalculateDiffuseTransfer();

			// The open vertex sees the whole hemisphere: the cosine's projection on Y00 is about 0.886.
			float open = floor.Vertices[4].Coefficients[0];
			float shadowed = floor.Vertices[5].Coefficients[0];
			Assert.InRange(open, 0.8f, 0.95f);
			Assert.True(shadowed < open * 0.6f, "shadowed " + shadowed + " open " + open);

			Assert.True(File.Exists(file));
			// The written file is expected to hold 16 coefficients per vertex, so reading it back
			// with 16 succeeds and with 36 fails.
			Assert.True(FloorWithRoof(file).ReadCoefficientsFromFile(16));
			Assert.False(FloorWithRoof(file).ReadCoefficientsFromFile(36));

			// Moving an object moves its points; its normals keep their direction.
			PRTObject moved = FloorWithRoof(TempFile("moved.prt"));
			// The transform is set before AddPRTObject, and the moved normal is checked after it.
			moved.TransformMatrix = Matrix.Translation(5, 0, 0);
			simulator.AddPRTObject(moved);
			AssertNear(new Vector3(0, 1, 0), moved.Vertices[4].Normal);
		}

		private static SHLight Light(float scale, float coefficient)
		{
			SHLight light = new SHLight(2, 0.5f, new ColorValue(1, 1, 1), scale, 0.2f, 0.1f, 1, 0);
			// Coefficient and shadow brightness get the same value, so the lerped shadow colour
			// can be checked against the coefficient.
			light.Coefficients[0] = coefficient;
			light.ShadowBrightness = coefficient;
			return light;
		}

		[Fact]
		public void LightLerpClampsItsFactorAndScaleStopsAtZero()
		{
			SHLight day = Light(2, 0.5f);
			SHLight night = Light(4, 0.25f);
			SHLight lerped = Light(0, 0);

			// A factor of -1 is held at 0 and gives the day's values; 2 is held at 1 and gives the
			// night's; 0.5 gives a scale midway, 3, between 2 and 4.
			SHLight.LerpSHLight(day, night, -1.0f, ref lerped);
			Assert.Equal(0.5f, lerped.Coefficients[0]);
			Assert.Equal(2.0f, lerped.ScaleFactor);
			SHLight.LerpSHLight(day, night, 2.0f, ref lerped);
			Assert.Equal(0.25f, lerped.Coefficients[0]);
			Assert.Equal(0.25f, lerped.ShadowColor.Red, 3);
			SHLight.LerpSHLight(day, night, 0.5f, ref lerped);
			Assert.Equal(3.0f, lerped.ScaleFactor, 3);

			SHLight dim = Light(0.3f, 1);
			// Two decreases from 0.3 are expected to end at exactly zero, so the scale stops there
			// rather than going negative.
			dim.DecreaseScale();
			dim.DecreaseScale();
			Assert.Equal(0.0f, dim.ScaleFactor);
		}

		[Fact]
		public void SunIsAboveTheHorizonAtNoonAndBelowAtMidnight()
		{
			using (Framework framework = new Framework())
			{
				SkydomeRenderer sky = new SkydomeRenderer(framework, new GameCamera(), "Data/Levels/Demolevel/Skydome/", 24.0f, 32.0f);
				// At a zenith of 90 the sun stands highest, there is no night, and the light
				// vector points down.
				sky.SunZenith = 90;
				sky.Update(0.0f, new ViewFrustum());
				Assert.False(sky.IsSunBelowHorizon);
				Assert.Equal(0.0f, sky.NightIntensity);
				Assert.True(sky.LightVector.Y < 0);

				// Rising behind a horizon 600 high on the dome of radius 800, the sun's centre is
				// still below it while its top edge (the sun is 60 high) is already above.
				sky.SunZenith = 23.7f;
				sky.Update(0.0f, new ViewFrustum());
				Assert.True(sky.IsSunCenterBelowHorizon);
				Assert.False(sky.IsSunBelowHorizon);

				// At 270 the sun is opposite noon, and the night is at full strength.
				sky.SunZenith = 270;
				sky.Update(0.0f, new ViewFrustum());
				Assert.True(sky.IsSunBelowHorizon);
				Assert.True(sky.IsSunCenterBelowHorizon);
				Assert.Equal(1.0f, sky.NightIntensity, 3);
			}
		}

		[Fact]
		public void ParticleWaitsItsDelayRepeatsAndFades()
		{
			Particle particle = new Particle(new Vector3(0, 0, 0), new Vector3(1, 0, 0), Color.FromArgb(255, 200, 100, 50),
				1.0f, 1.0f, 2.0f, 0.5f, 1);

			// Half of the 1 s delay has passed, so the particle has neither started nor moved.
			particle.Update(0.5f);
			Assert.False(particle.IsStarted);
			Assert.Equal(0.0f, particle.Position.X);

			particle.Update(0.5f);
			// The delay ends after the second step, and 1.5 s at speed 1 along X moves the
			// particle to 1.5.
			particle.Update(1.5f);
			Assert.Equal(1.5f, particle.Position.X, 3);
			// 0.5 s of life left, half of the 1 s fade: the colour is at half strength.
			particle.Update(0.25f);
			Assert.Equal(100, particle.DiffuseColor.R);

			// After 2 s of life the particle dies, and the next step starts it again at the origin
			// with its full red of 200.
			particle.Update(0.25f);
			Assert.False(particle.IsAlive);
			particle.Update(0.1f);
			Assert.True(particle.IsAlive);
			Assert.Equal(0.0f, particle.Position.X);
			Assert.Equal(200, particle.DiffuseColor.R);

			// A second life runs out too, and this time the particle does not come back.
			particle.Update(2.0f);
			particle.Update(0.1f);
			Assert.False(particle.IsAlive);
		}

		[Fact]
		public void ObjectWorldMatrixScalesThenRotatesThenTranslates()
		{
			ObjectAttributes attributes = new ObjectAttributes();
			// Before any setter, an object stands as its model was made.
			AssertNear(new Vector3(1, 2, 3), Vector3.TransformCoordinate(new Vector3(1, 2, 3), attributes.MatWorld));
			attributes.Scaling = new Vector3(2, 2, 2);
			// The angle is in degrees.
			attributes.SetRotationY(90);
			attributes.Translation = new Vector3(10, 0, 0);

			Vector3 moved = Vector3.TransformCoordinate(new Vector3(1, 0, 0), attributes.MatWorld);
			// Scaled to (2, 0, 0), turned about Y to (0, 0, -2), then moved by 10 along X.
			AssertNear(new Vector3(10, 0, -2), moved);

			// The uniform scale replaces the scaling of 2 and keeps the turn and the move, so (1,
			// 0, 0) goes to (3, 0, 0), then (0, 0, -3), then (10, 0, -3).
			attributes.SetUniformScale(3);
			AssertNear(new Vector3(10, 0, -3), Vector3.TransformCoordinate(new Vector3(1, 0, 0), attributes.MatWorld));
		}

		[Fact]
		public void ParameterSectionsAfterAnEmptyElementStillLoad()
		{
			// SaveToFile writes a null string as an empty element, which has no end tag.
			string terrainFile = TempFile("Terrain.xml");
			// In each file the empty element ends its section early, and the values after it must
			// still load, within that section and in the next one.
			File.WriteAllText(terrainFile, "<terrain><heightMap><fileName/><widthScale>32</widthScale></heightMap>" +
				"<prt><subObjectSize>4</subObjectSize></prt></terrain>");
			TerrainParameters terrain = new TerrainParameters(terrainFile);
			Assert.Equal(32.0f, terrain.WidthScale);
			Assert.Equal(4, terrain.PRTSubObjectSize);

			string waterFile = TempFile("Water.xml");
			File.WriteAllText(waterFile, "<water><general><waveTexture/><width>64</width></general>" +
				"<appearance><waterHeight>24</waterHeight></appearance></water>");
			WaterParameters water = new WaterParameters(waterFile);
			Assert.Equal(64, water.Width);
			Assert.Equal(24.0f, water.WaterHeight);
		}

		[Fact]
		public void WaterOfAnotherWidthThan64MovesItsWaves()
		{
			// The water files are copied to the temp folder so that the width can be changed to 32
			// without touching the shipped Water.xml.
			string folder = TempFile("water/");
			Directory.CreateDirectory(folder);
			foreach (string file in Directory.GetFiles(cLevelPath + "Water/"))
				File.Copy(file, folder + Path.GetFileName(file), true);
			File.WriteAllText(folder + "Water.xml", File.ReadAllText(folder + "Water.xml").Replace("<width>64</width>", "<width>32</width>"));

			using (Framework framework = new Framework())
			{
				WaterRenderer water = new WaterRenderer(framework, new GameCamera(), folder);
				// The test has no assertion: it passes if creating the device and moving the waves
				// at a width other than 64 throw nothing.
				framework.CreateDevice(0, true, 640, 480, null);
				water.UpdateVertexBuffer(0.5f);
			}
		}

		private static HeightMap LevelHeightMap()
		{
			HeightMap map = new HeightMap();
			// The result of loading is not checked; the shipped height map is expected to load.
			map.LoadFromBitmap(cLevelPath + "Terrain/heightmap.png");
			return map;
		}

		private static Vector3 Place(StaticObjectsRenderer objects, int i)
		{
			return ((StaticObject)objects.mStaticObjects[i]).Attributes.Translation;
		}

		[Fact]
		public void StaticObjectsSavedComeBackOnTheirCellsAndAreLoadedOncePerDevice()
		{
			using (Framework framework = new Framework())
			{
				StaticObjectsRenderer objects = new StaticObjectsRenderer(framework, new GameCamera(), cLevelPath + "Models/");
				objects.HeightMap = LevelHeightMap();
				objects.TerrainParameters = new TerrainParameters(cLevelPath + "Terrain/Terrain.xml");
				// The level's two objects are expected once the device exists.
				framework.CreateDevice(0, true, 640, 480, null);
				Assert.Equal(2, objects.mStaticObjects.Count);

				string file = TempFile("StaticObjects.xml");
				// An empty root lets the first reader add nothing, and SaveToFile then writes the
				// renderer's two objects. Reading that file adds them again, and each copy lands
				// where its original stands.
				File.WriteAllText(file, "<staticObjects/>");
				new StaticObjectsReader(file, objects).SaveToFile(file);
				new StaticObjectsReader(file, objects);
				Assert.Equal(4, objects.mStaticObjects.Count);
				AssertNear(Place(objects, 0), Place(objects, 2));
				AssertNear(Place(objects, 1), Place(objects, 3));

				// The device destroyed and created again: the level's objects are there once.
				framework.Dispose();
				framework.CreateDevice(0, true, 640, 480, null);
				Assert.Equal(2, objects.mStaticObjects.Count);
			}
		}

		/// <summary>
		/// The empty startTime comes before endTime, so the reader must read on past it.
		/// </summary>
		private const string cEmitterWithEmptyStart = "<emitter><effect>test.xml</effect><xFrom>8</xFrom><zFrom>8</zFrom>" +
			"<xTo>9</xTo><zTo>9</zTo><startTime/><endTime>-1</endTime></emitter>";

		[Fact]
		public void EmittersAfterAnEmptyElementAreKeptAndComeBackWithTheDevice()
		{
			using (Framework framework = new Framework())
			{
				ParticleRenderer particles = new ParticleRenderer(framework, new GameCamera(), cLevelPath + "Particles/");
				particles.HeightMap = LevelHeightMap();
				particles.TerrainParameters = new TerrainParameters(cLevelPath + "Terrain/Terrain.xml");
				framework.CreateDevice(0, true, 640, 480, null);
				// Of the level's emitters only test.xml starts at once; a sprite counts two triangles.
				int emitterTriangles = new ParticleEmitterParameters(cLevelPath + "Particles/test.xml").Count * 2;
				Assert.Equal(emitterTriangles, particles.RenderReflection(framework.Device, 0.0f, null));

				string file = TempFile("terrainEmitters.xml");
				// The file holds two emitters with the same effect as test.xml. The expected
				// triple count shows that each of them draws like test.xml and starts at once,
				// despite its empty start time.
				File.WriteAllText(file, "<terrainEmitters>" + cEmitterWithEmptyStart + cEmitterWithEmptyStart + "</terrainEmitters>");
				new TerrainEmittersReader(file, particles);
				Assert.Equal(3 * emitterTriangles, particles.RenderReflection(framework.Device, 0.0f, null));

				// The device destroyed and created again: the level's emitters draw once, with new buffers.
				framework.Dispose();
				framework.CreateDevice(0, true, 640, 480, null);
				// After the device is recreated only the level's emitter is drawn; the two added
				// from the temp file are gone.
				Assert.Equal(emitterTriangles, particles.RenderReflection(framework.Device, 0.0f, null));
			}
		}
	}
}
