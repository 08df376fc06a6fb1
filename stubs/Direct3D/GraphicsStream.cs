// Stand-in for Managed DirectX 9's Direct3D (written from this project's callers; draws nothing).
// GraphicsStream: the stream a buffer lock hands out. It works on the buffer's own bytes, so what
// is written through it stays in the buffer.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Microsoft.DirectX
{
	public class GraphicsStream : Stream
	{
		private readonly byte[] mData;
		private readonly int mStart;
		private readonly int mLength;
		private int mPosition;
		private readonly bool mCanWrite;

		public GraphicsStream(byte[] data, int offset, int length, bool canRead, bool canWrite)
		{
			if (data == null)
				throw new ArgumentNullException("data");
			if (offset < 0 || length < 0 || offset + length > data.Length)
				throw new ArgumentOutOfRangeException("offset");
			mData = data;
			mStart = offset;
			mLength = length;
			mCanWrite = canWrite;
		}

		public override bool CanRead { get { return true; } }
		public override bool CanSeek { get { return true; } }
		public override bool CanWrite { get { return mCanWrite; } }
		public override long Length { get { return mLength; } }

		public override long Position
		{
			get { return mPosition; }
			set
			{
				if (value < 0 || value > mLength)
					throw new ArgumentOutOfRangeException("value");
				mPosition = (int)value;
			}
		}

		public override void Flush()
		{
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			long basePos = origin == SeekOrigin.Begin ? 0 : origin == SeekOrigin.Current ? mPosition : mLength;
			Position = basePos + offset;
			return mPosition;
		}

		public override void SetLength(long value)
		{
			throw new NotSupportedException("A locked buffer has a fixed size.");
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			int n = Math.Max(0, Math.Min(count, mLength - mPosition));
			Buffer.BlockCopy(mData, mStart + mPosition, buffer, offset, n);
			mPosition += n;
			return n;
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			if (!mCanWrite)
				throw new NotSupportedException("The buffer was locked read-only.");
			if (count > mLength - mPosition)
				throw new InvalidOperationException("Write past the end of the locked range.");
			Buffer.BlockCopy(buffer, offset, mData, mStart + mPosition, count);
			mPosition += count;
		}

		/// <summary>Writes the raw bytes of an array of blittable values (floats, vertex structs...).</summary>
		public void Write(Array value)
		{
			byte[] bytes = ToBytes(value);
			Write(bytes, 0, bytes.Length);
		}

		/// <summary>The raw bytes of an array, a primitive or a blittable struct (as they lie in memory).</summary>
		internal static byte[] ToBytes(object value)
		{
			if (value == null)
				throw new ArgumentNullException("value");
			byte[] direct = value as byte[];
			if (direct != null)
				return (byte[])direct.Clone();
			Array array = value as Array;
			if (array != null)
			{
				if (array.Length == 0)
					return new byte[0];
				int size = Marshal.SizeOf(array.GetType().GetElementType()) * array.Length;
				byte[] result = new byte[size];
				GCHandle handle = GCHandle.Alloc(array, GCHandleType.Pinned);
				try
				{
					Marshal.Copy(handle.AddrOfPinnedObject(), result, 0, size);
				}
				finally
				{
					handle.Free();
				}
				return result;
			}
			int structSize = Marshal.SizeOf(value.GetType());
			byte[] bytes = new byte[structSize];
			IntPtr ptr = Marshal.AllocHGlobal(structSize);
			try
			{
				Marshal.StructureToPtr(value, ptr, false);
				Marshal.Copy(ptr, bytes, 0, structSize);
			}
			finally
			{
				Marshal.FreeHGlobal(ptr);
			}
			return bytes;
		}
	}
}
