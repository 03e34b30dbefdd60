/*
 * Node instance bound to an IRootNodeContainer that can be evaluated directly through Evaluate.
 */
using SeldaVik.API;
using SeldaVik.Runtime.Graph;

namespace SeldaVik.Graph.Interface {
	public interface IRootNodeInstance: INodeInstance< IRootNodeContainer > {
		void Evaluate( );
	}
}
