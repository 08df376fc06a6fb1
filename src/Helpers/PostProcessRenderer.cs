using System;
using System.Runtime.InteropServices;

using Microsoft.DirectX.Direct3D;
using Microsoft.Samples.DirectX.UtilityToolkit;
using Device = Microsoft.DirectX.Direct3D.Device;

namespace DaltaVia.Helpers
{
    /// <summary>
    /// Implements a basic post processor that renders a full-screen quad
    /// into a render target
    /// </summary>
    public partial class PostProcessRenderer : DeviceUser, IPostProcessRenderer
    {
        /// <summary>
        /// Structure representing a single vertex
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct PostProcessVertex
        {
            /// <summary>
            /// Only a two-component position: the quad is expected to be given in clip space, with
            /// no texture coordinates.
            /// </summary>
            public Microsoft.DirectX.Vector2 Position;

            /// <summary>
            /// Returns the vertex elements that have been defined for this vertex structure.
            /// </summary>
            public static VertexElement[] VertexElements
            {
                get
                {
                    // Must match PostProcessVertex field for field; a new field needs a new
                    // element with its byte offset.
                    VertexElement[] decl = new VertexElement[]{
                        new VertexElement(0, 0, DeclarationType.Float2, DeclarationMethod.Default, DeclarationUsage.Position, 0),
                        VertexElement.VertexDeclarationEnd,
                    };

                    return decl;
                }
            }
        }

        private Device mDevice;
        private VertexDeclaration mVertexDeclaration;
        private VertexBuffer mVertexBuffer;

        private Surface mOldRenderTarget;

        private bool mRendererStarted;

        /// <summary>
        /// Initializes a new PostProcessRenderer
        /// </summary>
        /// <param name="framework">Instance of the underlying UtilityToolkit application framework</param>
        public PostProcessRenderer(Framework framework)
            : base(framework)
        {
            // Every render call returns 0 until BeginPostProcess has run.
            mRendererStarted = false;
        }

        protected override void OnCreateDevice(object sender, DeviceEventArgs e)
        {
            UseCreatedDevice(e.Device);
        }

        protected override void OnResetDevice(object sender, DeviceEventArgs e)
        {
            mDevice = e.Device;
            // Holding a reference to the back buffer keeps it alive, so it must be released in
            // OnLostDevice before the device can reset.
            mOldRenderTarget = mDevice.GetRenderTarget(0);
        }

        protected override void OnLostDevice(object sender, EventArgs e)
        {

            // Released here because a device cannot reset while any default-pool surface reference
            // is held.
            if (mOldRenderTarget != null)
            {
                mOldRenderTarget.Dispose();
                mOldRenderTarget = null;
            }
        }

        protected override void OnDestroyDevice(object sender, EventArgs e)
        {
            if (mVertexBuffer != null)
            {
                mVertexBuffer.Dispose();
                mVertexBuffer = null;
            }

            if (mVertexDeclaration != null)
            {
                mVertexDeclaration.Dispose();
                mVertexDeclaration = null;
            }

            if (mOldRenderTarget != null)
            {
                mOldRenderTarget.Dispose();
                mOldRenderTarget = null;
            }
        }

        #region IPostProcessRenderer Members

        /// <summary>
        /// Stores the active backbuffer and activates the renderer
        /// </summary>
        public void BeginPostProcess()
        {
            // Releases the reference taken on the previous frame or reset before taking a new one,
            // so only one is ever held.
            if (mOldRenderTarget != null)
                mOldRenderTarget.Dispose();

            mOldRenderTarget = mDevice.GetRenderTarget(0);
            mRendererStarted = true;
        }

        /// <summary>
        /// Stops rendering using the post processor
        /// </summary>
        public void EndPostProcess()
        {
            // Restores the saved target but leaves mRendererStarted set; RenderFinalPass is what
            // clears it.
            if (mRendererStarted)
            {
                mDevice.SetRenderTarget(0, mOldRenderTarget);
            }
        }

        /// <summary>
        /// Renders a single pass of the post processor. More than one pass can be used
        /// to produce more complex effects
        /// </summary>
        /// <param name="device">The Direct3D device to use for rendering</param>
        /// <param name="elapsedTime">Time since the previous frame</param>
        /// <param name="renderSurface">The surface to render to</param>
        /// <returns>The number of primitives drawn</returns>
        public int RenderPostProcess(Device device, float elapsedTime, Surface renderSurface)
        {
            if (!mRendererStarted)
                return 0;

            // Each pass draws into the caller's surface; for several passes the caller supplies
            // alternating targets.
            device.SetRenderTarget(0, renderSurface);

            device.VertexDeclaration = mVertexDeclaration;
            device.SetStreamSource(0, mVertexBuffer, 0);

            // Two triangles in a strip over four vertices cover the whole screen.
            device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);

            return 2;
        }

        /// <summary>
        /// Any code needed to do the final post processing blending before rendering to
        /// the original backbuffer can be put here, and set up to execute at the correct time.
        /// </summary>
        /// <param name="device">The Direct3D device to use for rendering</param>
        /// <param name="elapsedTime">Time since the previous frame</param>
        /// <returns>The number of primitives drawn</returns>
        public int RenderFinalPass(Device device, float elapsedTime)
        {
            if (!mRendererStarted)
                return 0;

            // Final pass draws back into the target saved by BeginPostProcess, then disables the
            // renderer until the next Begin.
            device.SetRenderTarget(0, mOldRenderTarget);

            device.VertexDeclaration = mVertexDeclaration;
            device.SetStreamSource(0, mVertexBuffer, 0);

            device.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);
            mRendererStarted = false;
            return 2;
        }

        #endregion
    }
}
