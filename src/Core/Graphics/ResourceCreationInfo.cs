/*
 * Name and owner Guid attached to a graphics resource when it is created.
 */
using System.Runtime.InteropServices;
using System;

namespace SeldaVik.Core.Graphics
{
    [ComVisible(false)]
    public struct ResourceCreationInfo
    {
        public string Name;
        public Guid OwnerId;
    }
}
