/*
 * Creates node instances, each inside its own new child lifetime scope of the parent Autofac
 * scope. That child scope registers the requested type as itself, plus an IUniqueIdProvider that
 * carries the caller's Guid, so a node that takes the provider in its constructor receives that
 * id. The three-argument overload also registers a state type, with a fresh instance per
 * dependency.
 */
using System;
using System.Runtime.InteropServices;
using Autofac;
using Autofac.Builder;
using Autofac.Core;
using SeldaVik.Core;
using SeldaVik.Runtime;

namespace SeldaVik.Player.Composition.Factories {
  
  [ComVisible(false)]
  public class NodeInstanceFactory : INodeInstanceProvider {
    private ILifetimeScope parentscope;
    /// <summary>
    /// Overwritten by every GetInstance call, so it only ever refers to the most recent child
    /// scope.
    /// </summary>
    private ILifetimeScope currentscope;
    
    private class NodeIdProvider : IUniqueIdProvider {
      public NodeIdProvider(Guid uid) {
        UniqueId = uid;
      }
      public Guid UniqueId { get; private set; }
    }

    public NodeInstanceFactory(ILifetimeScope scope) {
      parentscope = scope;
    }

    private void SetChildScope(Guid id, ContainerBuilder cb, Type t) {
      cb.RegisterType(t).AsSelf();
      cb.Register(ctx => new NodeIdProvider(id)).As<IUniqueIdProvider>();
    }

    private void SetChildScope(Guid id, ContainerBuilder cb, Type t, Type tState) {
      cb.RegisterType(t).AsSelf();
      // InstancePerDependency gives each consumer of tState in this child scope its own instance.
      cb.RegisterType(tState).AsSelf().InstancePerDependency();
      cb.Register(ctx => new NodeIdProvider(id)).As<IUniqueIdProvider>();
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
