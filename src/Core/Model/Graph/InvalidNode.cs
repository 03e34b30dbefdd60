/*
 * Holds a node's id, title, position and parent patch as fixed values, with metadata built from a
 * system name. It exposes no pins and a null node instance, and its internal raise methods fire
 * the Renamed and ContentChanged events.
 */
using System;
using System.Collections.Generic;
using SeldaVik.Runtime;
using SeldaVik.Runtime.Graph;
using SeldaVik.Runtime.Graph.Model;
using SDXV2 = SharpDX.Vector2;
using INodeInstance = SeldaVik.API.INodeInstance;

namespace SeldaVik.Core.Model.Graph
{
    [System.Runtime.InteropServices.ComVisible(false)]
    public class InvalidNode : INode
    {
        private readonly Guid uid;
        private readonly IPatch parentPatch;
        private readonly UnknownNodeMetadata metadata;
        private readonly string title;
        private readonly SDXV2 position;

        public event EventHandler Renamed;

        public event EventHandler ContentChanged;

        public InvalidNode(Guid uid, string title, IPatch parentPatch, SDXV2 position, string systemName)
        {
            // The parent patch is required because the constructor reads its type to build the
            // metadata, so a null patch is rejected before that.
            if (parentPatch == null)
                throw new ArgumentNullException("parentPatch");

            this.uid = uid;
            this.parentPatch = parentPatch;
            this.title = title;
            this.position = position;

            // Metadata keeps the unresolved system name together with the parent patch type.
            this.metadata = new UnknownNodeMetadata(systemName, parentPatch.GetType());
        }

        public IPatch ParentPatch { get { return parentPatch; } }

        public INodeMetadata Metadata { get { return metadata; } }

        public IContent InnerContent { get; set; }

        /// <summary>
        /// Always null, so callers must cope with a node that has no instance.
        /// </summary>
        public INodeInstance NodeInstance { get { return null; } }

        public Guid Id { get { return uid; } }

        /// <summary>
        /// Name and Title return the same title field.
        /// </summary>
        public string Name { get { return title; } }

        public string Title { get { return title; } }

        /// <summary>
        /// Returns a new empty array each call, so pin loops over an invalid node do nothing.
        /// </summary>
        public IReadOnlyList<IPin> Pins { get { return new IPin[] {}; } }

        public float PositionX { get { return position.X; } }

        public float PositionY { get { return position.Y; } }

        internal void RaisedRename()
        {
            // The null check skips raising when no handler is subscribed.
            if (Renamed != null)
                Renamed(this, EventArgs.Empty);
        }

        internal void RaisedContentChanged()
        {
            if (ContentChanged != null)
                ContentChanged(this, EventArgs.Empty);
        }
    }
}
