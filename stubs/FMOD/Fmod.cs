// Stand-in for the FMOD sound engine's C# API (namespace FMOD), written from this project's caller
// in src/ (GameRenderer.LoadMusic, Update, DisposeMusic). It plays nothing: every call answers OK,
// except createSound of a file that does not exist (ERR_FILE_NOTFOUND).
using System;

namespace FMOD
{
	public enum RESULT
	{
		OK,
		ERR_FILE_NOTFOUND,
		ERR_INVALID_PARAM,
	}

	[Flags]
	public enum INITFLAG
	{
		NORMAL = 0x0,
	}

	[Flags]
	public enum MODE
	{
		LOOP_OFF = 0x1,
		HARDWARE = 0x20,
	}

	public enum CHANNELINDEX
	{
		FREE = -1,
	}

	public class VERSION
	{
		/// <summary>The version this stand-in reports, packed as 0xAAAABBCC.</summary>
		public const uint number = 0x00040000;
	}

	public class Error
	{
		public static string String(RESULT result)
		{
			switch (result)
			{
				case RESULT.OK:
					return "No errors.";
				case RESULT.ERR_FILE_NOTFOUND:
					return "File not found.";
				case RESULT.ERR_INVALID_PARAM:
					return "An invalid parameter was passed to this function.";
				default:
					return "Unknown error.";
			}
		}
	}

	/// <summary>The exception GameRenderer.LoadMusic catches; the stand-in never throws it.</summary>
	public class FmodException : Exception
	{
	}

	public class Factory
	{
		public static RESULT System_Create(ref System system)
		{
			system = new System();
			return RESULT.OK;
		}
	}

	public class System
	{
		internal System()
		{
		}

		public RESULT init(int maxChannels, INITFLAG flags, IntPtr extraDriverData)
		{
			return maxChannels < 0 ? RESULT.ERR_INVALID_PARAM : RESULT.OK;
		}

		public RESULT getVersion(ref uint version)
		{
			version = VERSION.number;
			return RESULT.OK;
		}

		public RESULT createSound(string name, MODE mode, ref Sound sound)
		{
			if (name == null || !global::System.IO.File.Exists(name))
				return RESULT.ERR_FILE_NOTFOUND;
			sound = new Sound(mode);
			return RESULT.OK;
		}

		public RESULT playSound(CHANNELINDEX channelId, Sound sound, bool paused, ref Channel channel)
		{
			if (sound == null)
				return RESULT.ERR_INVALID_PARAM;
			channel = new Channel();
			return RESULT.OK;
		}

		public RESULT update()
		{
			return RESULT.OK;
		}

		public RESULT close()
		{
			return RESULT.OK;
		}

		public RESULT release()
		{
			return RESULT.OK;
		}
	}

	public class Sound
	{
		private MODE mMode;

		internal Sound(MODE mode)
		{
			mMode = mode;
		}

		public RESULT setMode(MODE mode)
		{
			mMode = mode;
			return RESULT.OK;
		}
	}

	public class Channel
	{
		internal Channel()
		{
		}
	}
}
