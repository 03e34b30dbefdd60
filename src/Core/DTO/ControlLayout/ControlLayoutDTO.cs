/*
 * Data holders for a saved control layout: grid snap settings, a layout id, and for each node its
 * id, position and size.
 */
using SeldaVik.API;
using Newtonsoft.Json;
using System;

namespace SeldaVik.Core.DTO.ControlLayout
{
    [JsonObject(Id="Patchlayout")]
    public class ControlLayoutDTO
    {
        public int GridSnapSize;

        public int GridSnapSpacingX;

        public int GridSnapSpacingY;

        public Guid Id;

        public ControlLayoutNodeDTO[] Nodes;
    }

    [JsonObject(Id = "Node")]
    public class ControlLayoutNodeDTO
    {
        public Guid Id;

        public int X;

        public int Y;

        public int SizeX;

        public int SizeY;
    }
}
