/*
 * Ways graphics commands are recorded. Immediate is value 0 and the default.
 */
namespace SeldaVik.Graphics.Direct3D11 {
	public enum CommandRecordMode {
		Immediate, Queued, BlockingCollection
	}
}
