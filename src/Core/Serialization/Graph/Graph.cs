/*
 * Plain data objects for saving a node graph as JSON: nodes with their position, fold state,
 * parameters and pins, groups that list their member node ids, and links that join a pin on one
 * node to a pin on another. Each type has a Clone that builds a new instance and copies its arrays
 * element by element, so a copy's arrays can be changed without touching the source.
 */
using System;
using System.Linq;
using Newtonsoft.Json;

namespace SeldaVik.Core.Serialization.Graph
{
    [JsonObject(Id = "Node")]
    public class NodeDTO
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string SystemName { get; set; }
        public string Category { get; set; }
        public string Title { get; set; }
        public int X { get; set; }
        public int Y { get; set; }
        public bool  Folded { get; set; }
        public bool IsContentVisible { get; set; }
        public string[] ClosedTypes { get; set; }

        public ParameterDTO[] Params { get; set; }
        public ParameterDTO[] Pins { get; set; }

        /// <summary>
        /// Value fields are copied directly and each ParameterDTO is cloned, so the copy gets new
        /// arrays and new parameter objects. A null Pins becomes an empty array in the copy.
        /// ClosedTypes and Params have no such check, so both must be set before calling Clone.
        /// </summary>
        public NodeDTO Clone()
        {
            var nodeDTO = new NodeDTO();
            nodeDTO.Id = this.Id;
            nodeDTO.Name = this.Name;
            nodeDTO.SystemName = this.SystemName;
            nodeDTO.Category = this.Category;
            nodeDTO.Title = this.Title;
            nodeDTO.X = this.X;
            nodeDTO.Y = this.Y;
            nodeDTO.Folded = this.Folded;
            nodeDTO.IsContentVisible = this.IsContentVisible;
            nodeDTO.ClosedTypes = this.ClosedTypes.ToArray();
            nodeDTO.Params = this.Params.Select(p => p.Clone()).ToArray();
            nodeDTO.Pins = this.Pins == null ? new ParameterDTO[0] : this.Pins.Select(p => p.Clone()).ToArray();
            
            
            return nodeDTO;
        }
    }

    [JsonObject(Id = "Group")]
    public class NodeGroupDTO
    {
        /// <summary>
        /// Starting with an empty array lets Clone and other readers use NodeIds without a null
        /// check when a group is built in code.
        /// </summary>
        public NodeGroupDTO()
        {
            this.NodeIds = new Guid[0];
        }

        public Guid[] NodeIds;


        /// <summary>
        /// The copy gets its own array, but Guid is a value type, so the ids themselves are copied.
        /// </summary>
        public NodeGroupDTO Clone()
        {
            var groupDTO = new NodeGroupDTO();
            groupDTO.NodeIds = this.NodeIds.ToArray();
            return groupDTO;
        }

    }

    [JsonObject(Id = "Link")]
    public class LinkDTO
    {        
        public Guid NodeId1 { get; set; }
        public string PinId1 { get; set; }
        public Guid NodeId2 { get; set; }
        public string PinId2 { get; set; }
        public ParameterDTO[] Params { get; set; }

        /// <summary>
        /// Params starts empty for the same reason, so Clone can select over it without a null
        /// check.
        /// </summary>
        public LinkDTO()
        {
            this.Params = new ParameterDTO[0];
        }

        public LinkDTO Clone()
        {
            var linkDTO = new LinkDTO();
            linkDTO.NodeId1 = this.NodeId1;
            linkDTO.NodeId2 = this.NodeId2;
            linkDTO.PinId1 = this.PinId1;
            linkDTO.PinId2 = this.PinId2;
            linkDTO.Params = this.Params.Select(p => p.Clone()).ToArray();

            return linkDTO;
        }
    }

    public class ParameterDTO
    {       
        public string Name;
        public string Value;

        public bool IsExposed;

        /// <summary>
        /// Copies all three fields. The two strings are shared, but strings cannot be changed in
        /// place, so sharing them does not tie the copies together.
        /// </summary>
        public ParameterDTO Clone()
        {
            var paramDTO = new ParameterDTO();
            paramDTO.Name = this.Name;
            paramDTO.Value = this.Value;
            paramDTO.IsExposed = this.IsExposed;
            return paramDTO;
        }
    }

}
