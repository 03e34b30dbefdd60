/*
 * Tags a command with the CommandSourceOrigin it came from. Each static property returns a new
 * instance on every read. The class defines no equality of its own, so two reads compare unequal
 * by reference, and callers should compare Origin instead.
 */
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime
{
	[ComVisible(false)]
	public class CommandSource
	{
		private readonly CommandSourceOrigin origin;

		public CommandSourceOrigin Origin
		{
			get { return origin; }
		}

		public CommandSource(CommandSourceOrigin origin)
		{
			this.origin = origin;
		}

		/// <summary>
		/// A command from a file maps to the Load origin.
		/// </summary>
		public static CommandSource FromFile
		{
			get { return new CommandSource(CommandSourceOrigin.Load); }
		}

		public static CommandSource Editor
		{
			get { return new CommandSource(CommandSourceOrigin.Editor); }
		}

		public static CommandSource Runtime
		{
            get { return new CommandSource(CommandSourceOrigin.Runtime); }
        }

		public static CommandSource Network
		{
			get { return new CommandSource(CommandSourceOrigin.Network); }
		}
	}
}
