/*
 * Declares a single callback through which an implementer receives each OSCPacket.
 */
using SeldaVik.Core.IO;
using System.Runtime.InteropServices;

namespace SeldaVik.Core.IO
{
	[ComVisible(false)]
	public interface IOscPacketReceiver
	{
		void OnReceive(OSCPacket packet);
	}
}
