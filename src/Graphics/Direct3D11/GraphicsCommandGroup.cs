/*
 * Identifies a named group of commands that an encoder may report to observers through PushGroup
 * and PopGroup.
 */
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11
{
	[ComVisible(false)]
	public struct GraphicsCommandGroup
    {
        public Guid Id;
        public String Name;

        public GraphicsCommandGroup(Guid id, String name)
        {
            Id = id;
            Name = name;
        }
    }
}
