/*
 * A named unit of work for a graphics command encoder; SplitCommand builds a no-op command whose
 * fresh Id lets split begin and end calls be paired.
 */
using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Graphics.Direct3D11
{
	[ComVisible(false)]
    public struct GraphicsCommand
    {
        public Guid Id;
        public String Name;
        public GraphicsCommandDelegate Task;

        public static GraphicsCommand SplitCommand(String name)
        {
            return new GraphicsCommand()
            {
                Id = Guid.NewGuid(),
                Name = name,
                Task = ctx => { }
            };
        }
    }
}
