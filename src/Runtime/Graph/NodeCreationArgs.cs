using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Runtime.Graph
{
    /// <summary>
    /// Name, position and id of a node about to be created in a patch.
    /// </summary>
    [ComVisible(false)]
    public class NodeCreationArgs
    {
        public string Name { get; private set; }
        public float X { get; private set; }
        public float Y { get; private set; }
        public Guid Uid { get; private set; }

        public NodeCreationArgs(string name, float x, float y, Guid uid)
        {
            Name = name;
            X = x;
            Y = y;
            Uid = uid;
        }
    }
}
