/*
 * Runs the whole program through DaltaViaMain, one Framework per test, and checks three end-to-end
 * runs: the demo playing through to exit, camera points recorded with Space, and the main menu's
 * shortcuts. Start initializes the program before the framework, window and device are created.
 * RunFrames then alternates OnFrameMove and OnFrameRender with a fixed step, and KeyDown feeds key
 * presses through OnMsgProc. The tests write files under the shared level folder, and the assembly
 * attribute turns off parallel test runs.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

using Microsoft.DirectX;
using Microsoft.Samples.DirectX.UtilityToolkit;

using DaltaVia;
using DaltaVia.Game;
using DaltaVia.GUI;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DaltaVia.Tests
{
	/// <summary>
	/// The program's jobs, driven through DaltaViaMain as Main joins it, with the shipped data.
	/// </summary>
	public class ProgramTests
	{
		private const string cLevelPath = "Data/Levels/Demolevel/";

		public ProgramTests()
		{
			// xUnit creates a new instance for each test, so every test starts with the working
			// directory at the test binaries' folder, where the relative Data paths resolve.
			Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
		}

		/// <summary>Starts the program as Main does, up to the main loop.</summary>
		private static DaltaViaMain Start(Framework framework)
		{
			DaltaViaMain program = new DaltaViaMain(framework);
			framework.SetCursorSettings(false, true);
			program.Init();
			framework.Initialize(false, false, false);
			framework.CreateWindow("DaltaVia! - #Redux#");
			framework.CreateDevice(0, true, 640, 480, program);
			return program;
		}

		/// <summary>Runs frames of the given length until the program exits or maxFrames pass.</summary>
		private static int RunFrames(Framework framework, DaltaViaMain program, float elapsed, int maxFrames)
		{
			int frames = 0;
			double total = 0;
			// The frame cap stops a run that never reaches Exit; with 0.5 s steps, 1000 frames
			// stand for 500 s of game time.
			while (program.gameState != GameStates.Exit && frames < maxFrames)
			{
				program.OnFrameMove(framework.Device, total, elapsed);
				// A frame move can set Exit, and the tests expect the device to be gone by then,
				// so that frame is not rendered.
				if (program.gameState != GameStates.Exit)
					program.OnFrameRender(framework.Device, total, elapsed);
				total += elapsed;
				frames++;
			}
			return frames;
		}

		private static void KeyDown(DaltaViaMain program, Keys key)
		{
			bool noFurtherProcessing = false;
			// The key code travels in wParam as the Keys value, and the noFurtherProcessing result
			// is ignored.
			program.OnMsgProc(IntPtr.Zero, NativeMethods.WindowMessage.KeyDown, new IntPtr((int)key), IntPtr.Zero, ref noFurtherProcessing);
		}

		[Fact]
		public void DemoComputesTransferAndEndsItselfAfterTheFadeOut()
		{
			string coefficientFile = cLevelPath + "Terrain/Terrain.prt";
			// Removing the coefficient file makes the demo compute the transfer again, which the
			// File.Exists check then proves.
			File.Delete(coefficientFile);

			using (Framework framework = new Framework())
			{
				DaltaViaMain program = Start(framework);
				Assert.Equal(GameStates.Demo, program.gameState);

				int frames = RunFrames(framework, program, 0.5f, 1000);

				Assert.Equal(GameStates.Exit, program.gameState);
				Assert.True(File.Exists(coefficientFile));
				Assert.Null(framework.Device);
				// The first frame only prepares; the demo then runs past 205 + 7 seconds.
				Assert.InRange(frames * 0.5f, 212.0f, 214.0f);
			}
		}

		[Fact]
		public void SpaceRecordsTheCameraAndEscapeExits()
		{
			string cameraFile = cLevelPath + "cameraNew.xml";
			File.Delete(cameraFile);

			using (Framework framework = new Framework())
			{
				DaltaViaMain program = Start(framework);
				RunFrames(framework, program, 0.5f, 4);

				KeyDown(program, Keys.Space);
				KeyDown(program, Keys.Space);

				CameraControlPoints points = new CameraControlPoints(cameraFile);
				// Each Space press is expected to append one point and write the file at once,
				// since it is read back with no frames run in between.
				Assert.Equal(2, points.List.Count);
				Vector3 saved = ((ControlPoint)points.List[1]).position;
				Assert.NotEqual(0.0f, saved.Y);

				KeyDown(program, Keys.Escape);
				Assert.Equal(GameStates.Exit, program.gameState);
				Assert.Null(framework.Device);
			}
		}

		[Fact]
		public void MenuShortcutsSwitchToTheDemoAndExitAndDisabledEntriesDoNothing()
		{
			using (Framework framework = new Framework())
			{
				DaltaViaMain program = Start(framework);
				program.gameState = GameStates.MainMenu;
				RunFrames(framework, program, 0.1f, 2);

				// C is the disabled Campaign entry's shortcut.
				KeyDown(program, Keys.C);
				Assert.Equal(GameStates.MainMenu, program.gameState);

				KeyDown(program, Keys.D);
				Assert.Equal(GameStates.Demo, program.gameState);

				// D left the program in the demo, so the state goes back to the menu before Escape
				// is tried there.
				program.gameState = GameStates.MainMenu;
				KeyDown(program, Keys.Escape);
				Assert.Equal(GameStates.Exit, program.gameState);
			}
		}
	}
}
