using System;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.Samples.DirectX.UtilityToolkit;
using DaltaVia.Helpers;
using System.Drawing;

namespace DaltaVia.Test
{
	/// <summary>
	/// Renderer that draws a single colored test triangle.
	/// </summary>
	public class TestRenderer: DeviceUser, IRenderer
	{
		private VertexBuffer mVertexBuffer = null;

		public TestRenderer(Framework framework)
			: base (framework)
		{
		}

		#region DeviceUser methods
		/// <summary>
		/// Handle device creation event
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected override void	OnCreateDevice(object sender, DeviceEventArgs e)
		{
			UseCreatedDevice(e.Device);
		}
		/// <summary>
		/// Handle buffer creation event
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public void OnCreateVertexBuffer(object sender, EventArgs e)
		{
			// The sender must be the vertex buffer to fill; any other object makes this cast
			// throw.
			VertexBuffer vb = (VertexBuffer)sender;
            // Offset 0 and size 0 lock the whole buffer; the stream must be released by Unlock
            // before the buffer can be drawn.
            GraphicsStream stm = vb.Lock(0, 0, LockFlags.None);
            // Transformed vertices are already in screen pixels, so no world, view or projection
            // matrix applies; Rhw 1.0 keeps the position as given.
            CustomVertex.TransformedColored[] verts = new CustomVertex.TransformedColored[3];
            verts[0].X = 150;
            verts[0].Y = 50;
            verts[0].Z = 0.5f;
            verts[0].Rhw = 1.0f;
            verts[0].Color = Color.Aqua.ToArgb();

            verts[1].X = 250;
            verts[1].Y = 250;
            verts[1].Z = 0.5f;
            verts[1].Rhw = 1.0f;
            verts[1].Color = Color.Brown.ToArgb();
    
            verts[2].X =  50;
            verts[2].Y = 250;
            verts[2].Z = 0.5f;
            verts[2].Rhw = 1.0f;
            verts[2].Color = Color.LightPink.ToArgb();

            stm.Write(verts);
            vb.Unlock();
		}

		/// <summary>
		/// Handle device lost event
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected override void OnLostDevice(object sender, EventArgs e)
		{
			System.Console.WriteLine("TestRenderer onLostDevice");
		}

		/// <summary>
		/// Handle device reset event
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected override void OnResetDevice(object sender, DeviceEventArgs e)
		{
			System.Console.WriteLine("TestRenderer onResetDevice");
			// Pool.Default contents do not survive a device reset, so the three vertices are
			// written again here into the same buffer object.
			OnCreateVertexBuffer(this.mVertexBuffer, null);
		}

		/// <summary>
		/// Handle device destruction event
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected override void OnDestroyDevice(object sender, EventArgs e)
		{
			System.Console.WriteLine("TestRenderer onDestroyDevice");
			// UseCreatedDevice makes a new buffer for the next device.
			if (mVertexBuffer != null)
			{
				mVertexBuffer.Dispose();
				mVertexBuffer = null;
			}
		}
		/// <summary>
		/// use created device
		/// </summary>
		/// <param name="device"></param>
		public override void UseCreatedDevice(Device device)
		{
            // Three vertices in the default pool, which gives one triangle; this pool is what
            // makes the refill on reset necessary.
            mVertexBuffer = new VertexBuffer(typeof (CustomVertex.TransformedColored),
                3, device, Usage.None, CustomVertex.TransformedColored.Format, Pool.Default);

            // The Created handler refills the vertex data whenever the buffer raises that event,
            // and the direct call below fills it on first creation.
            mVertexBuffer.Created += new System.EventHandler(this.OnCreateVertexBuffer);
            OnCreateVertexBuffer(mVertexBuffer, null);
		}
		#endregion

		#region IRenderer methods

		/// <summary>
		/// Update renderer according to time.
		/// </summary>
		/// <param name="elapsedTime">The elapsed time</param>
		/// <param name="frustum">The view frustum</param>
		public void Update(float elapsedTime, ViewFrustum frustum)
		{

		}
		/// <summary>
		/// Render the test triangle.
		/// </summary>
		/// <param name="device">D3D device on which to render</param>
		/// <param name="elapsedTime">The elapsed time</param>
		/// <param name="dirLight">The directional light</param>
		/// <returns>Returns the number of draw calls that was used to draw this renderer.</returns>
		public int Render(Device device, float elapsedTime, DirectionalLight dirLight)
		{
			if (device == null)
			    return 0;

            // Stream 0 and the vertex format must match the buffer's TransformedColored layout, or
            // the draw reads the data wrongly.
            device.SetStreamSource(0, mVertexBuffer, 0);
			
            device.VertexFormat = CustomVertex.TransformedColored.Format;
            // Start vertex 0 and primitive count 1 draw the one triangle held in the three
            // vertices.
            device.DrawPrimitives(PrimitiveType.TriangleList, 0, 1);
			// One DrawPrimitives call was made; a null device returns 0 because nothing was drawn.
			return 1;
		}
		
		#endregion
	}
}
