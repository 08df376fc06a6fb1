using System;

using Microsoft.DirectX.Direct3D;
using Microsoft.Samples.DirectX.UtilityToolkit;

namespace DaltaVia
{
	/// <summary>
	/// States the program can be in. None comes first and is 0, the state before any device exists.
	/// </summary>
	public enum GameStates
	{
		None = 0,
		MainMenu,
		Demo,
		Exit
	}

	/// <summary>
	/// An object that follows the framework's device events and can be handed an existing device.
	/// </summary>
	public interface IDeviceUser
	{
		bool finalized { get; }

		void DeviceUserInit(Framework framework);
		void DeviceUserFinalize();
		void UseCreatedDevice(Device device);
	}

	/// <summary>
	/// Owner of the game state; setting gameState switches to that state.
	/// </summary>
	public interface IGameStateHandler
	{
		GameStates gameState { get; set; }
	}

	/// <summary>
	/// The renderer that drives a whole game state: it updates, renders and handles window messages
	/// each frame.
	/// </summary>
	public interface IRenderManager
	{
		void Update(Device device, float elapsedTime);
		void Render(Device device, float elapsedTime);
		IntPtr HandleMessages(IntPtr hWnd, NativeMethods.WindowMessage msg, IntPtr wParam, IntPtr lParam, ref bool noFurtherProcessing);
	}
}
