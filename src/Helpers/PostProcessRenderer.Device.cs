/*
 * Sets the post-process renderer up for a device: it keeps the device, builds the vertex
 * declaration from PostProcessVertex's elements and fills a vertex buffer with the full-screen
 * quad the post-process passes draw.
 */
using Microsoft.DirectX.Direct3D;
using Device = Microsoft.DirectX.Direct3D.Device;

namespace DaltaVia.Helpers
{
    public partial class PostProcessRenderer
    {
        public override void UseCreatedDevice(Device device)
        {
            // Stored first, because the declaration and buffer below are created on mDevice.
            mDevice = device;

            mVertexDeclaration = new VertexDeclaration(mDevice, PostProcessVertex.VertexElements);

            // The full-screen quad in clip space, in strip order: top left, top right, bottom
            // left, bottom right.
            PostProcessVertex[] vertices = new PostProcessVertex[4];
            vertices[0].Position = new Microsoft.DirectX.Vector2(-1.0f, 1.0f);
            vertices[1].Position = new Microsoft.DirectX.Vector2(1.0f, 1.0f);
            vertices[2].Position = new Microsoft.DirectX.Vector2(-1.0f, -1.0f);
            vertices[3].Position = new Microsoft.DirectX.Vector2(1.0f, -1.0f);

            // VertexFormats.None, as the layout comes from the vertex declaration; the managed
            // pool lets Direct3D restore the buffer after a device reset.
            mVertexBuffer = new VertexBuffer(typeof(PostProcessVertex), vertices.Length, mDevice, Usage.WriteOnly, VertexFormats.None, Pool.Managed);
            mVertexBuffer.SetData(vertices, 0, LockFlags.None);
        }
    }
}
