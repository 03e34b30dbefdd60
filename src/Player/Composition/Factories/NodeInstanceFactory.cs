/*
 * Creates node instances through Autofac, each in its own child lifetime scope of the injected
 * scope. The child scope registers the requested type, an optional state type, and an
 * IUniqueIdProvider bound to the caller's Guid. Whatever the node's constructor requests therefore
 * sees that id. currentscope holds only the scope from the most recent call.
 */
using Autofac;
using SeldaVik.Core;
using SeldaVik.Runtime;
using System;

namespace SeldaVik.Player.Composition.Factories {
	public class NodeInstanceFactory : INodeInstanceProvider {
		private class NodeIdProvider : IUniqueIdProvider {
			public NodeIdProvider(Guid uid) {
				UniqueId = uid;
			}

			public Guid UniqueId { get; private set; }
		}
		ILifetimeScope parentscope;
		ILifetimeScope currentscope;

		public NodeInstanceFactory(ILifetimeScope scope) {
			this.parentscope = scope;
		}
		private void SetChildScope(Guid id, ContainerBuilder cb, Type t) {

			cb.RegisterType(t).AsSelf();
			// Because this is registered per child scope, two nodes created with different ids
			// each receive their own id.
			cb.Register(ctx => new NodeIdProvider(id))
				.As<IUniqueIdProvider>();
		}

		private void SetChildScope(Guid id, ContainerBuilder cb, Type t, Type tState) {

			cb.RegisterType(t).AsSelf();
			// InstancePerDependency gives each consumer of the state type a new object instead of
			// one shared within the scope.
			cb.RegisterType(tState).AsSelf()
				.InstancePerDependency();
			cb.Register(ctx => new NodeIdProvider(id))
				.As<IUniqueIdProvider>();
		}

		public object GetInstance(Guid id, Type t) {
			currentscope = parentscope.BeginLifetimeScope(cb => SetChildScope(id, cb, t));
			return currentscope.Resolve(t);
		}

		public object GetInstance(Guid id, Type t, Type tstate) {
			currentscope = parentscope.BeginLifetimeScope(cb => SetChildScope(id, cb, t, tstate));
			return currentscope.Resolve(t);
		}
	}
}
