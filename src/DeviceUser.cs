/*
 * Gives subclasses a single registration with a framework's device events. DeviceUserInit binds
 * the four abstract handlers to DeviceCreated, DeviceReset, DeviceLost and Disposing, and
 * DeviceUserFinalize removes them again. The mFinalized flag tracks whether handlers are attached,
 * so initialising again first detaches from the old framework, and finalising twice does nothing.
 */
using System;

using Microsoft.Win32;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.Samples.DirectX.UtilityToolkit;

namespace DaltaVia
{
	/// <summary>
	/// Base class for objects that react to device events of the framework.
	/// </summary>
	public abstract class DeviceUser : IDeviceUser
	{
		/// <summary>
		/// The delegates are kept so that DeviceUserFinalize can remove exactly the instances that
		/// were added.
		/// </summary>
		protected DeviceEventHandler mCreateDeviceEvent = null;
		protected DeviceEventHandler mResetDeviceEvent = null;
		protected EventHandler mLostDeviceEvent = null;
		protected EventHandler mDestroyDeviceEvent = null;

		protected Framework mFramework = null;
		/// <summary>
		/// Starts true so the first DeviceUserInit, run from the constructor, has nothing to
		/// detach.
		/// </summary>
		protected bool mFinalized = true;

		public DeviceUser(Framework framework)
		{
			DeviceUserInit(framework);
		}

		public bool finalized
		{
			get { return mFinalized; }
		}

		public virtual void DeviceUserInit(Framework framework)
		{
			if( !mFinalized )
				DeviceUserFinalize();

			mFramework = framework;

			mCreateDeviceEvent = new DeviceEventHandler(this.OnCreateDevice);
			mResetDeviceEvent = new DeviceEventHandler(this.OnResetDevice);
			mLostDeviceEvent = new EventHandler(this.OnLostDevice);
			mDestroyDeviceEvent = new EventHandler(this.OnDestroyDevice);

			mFramework.DeviceCreated += mCreateDeviceEvent;
			mFramework.DeviceReset += mResetDeviceEvent;
			mFramework.DeviceLost += mLostDeviceEvent;
			// Framework disposal is routed to OnDestroyDevice.
			mFramework.Disposing += mDestroyDeviceEvent;

			mFinalized = false;
		}

		public virtual void DeviceUserFinalize()
		{
			if( mFinalized )
				return;

			mFramework.DeviceCreated -= mCreateDeviceEvent;
			mFramework.DeviceReset -= mResetDeviceEvent;
			mFramework.DeviceLost -= mLostDeviceEvent;
			mFramework.Disposing -= mDestroyDeviceEvent;

			mCreateDeviceEvent = null;
			mResetDeviceEvent = null;
			mLostDeviceEvent = null;
			mDestroyDeviceEvent = null;
			
			// Dropping the reference means a finalized object no longer holds the framework.
			mFramework = null;
			mFinalized = true;
		}

		protected abstract void OnCreateDevice(object sender, DeviceEventArgs e);
		protected abstract void OnLostDevice(object sender, EventArgs e);
		protected abstract void OnResetDevice(object sender, DeviceEventArgs e);
		protected abstract void OnDestroyDevice(object sender, EventArgs e);

		public abstract void UseCreatedDevice(Microsoft.DirectX.Direct3D.Device device);
	}
}
