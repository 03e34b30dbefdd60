/*
 * Internal editing surface of a patch beyond IPatch: constructing, creating and removing nodes,
 * adding and removing links, recording invalid nodes and links, setting the uid, clearing, and
 * initializing with an IFlareContext. The node and link mutations take a commandSource object as
 * their first argument, so each such change carries its origin.
 */
using SeldaVik.API;
using SeldaVik.Core;
using SeldaVik.Core.Model.Graph;
using SeldaVik.Graph;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;
using System;

namespace SeldaVik.Graph.Interface {
	public interface IInternalPatch: IPatch {
		INodeContainer ParentContainer { get; }
		void SetUid( Guid uid );
		bool ShowPinNames { get; }
		void ClearPatch( );
		INode FindInvalidNode( Guid uid );
		void ConstructNode( object commandSource, INode n, NodeInstanceCreationArguments args );
		INode CreateNode( object commandSource, NodeCreationArgs creationArgs, NodeInstanceCreationArguments instanceArguments );
		void RemoveNode( object commandSource, INode node );
		ILink AddLink( object commandSource, IPin p1, IPin p2 );
		void RemoveLink( object commandSource, ILink link );
		void AddInvalidLink( InvalidLink invalidLink );
		void AddInvalidNode( InvalidNode invalidNode );
		void Initialize( IFlareContext context );
	}
}
