/*
 * Holds one patch's serialized form (nodes, sub-patch nodes, groups and links) and converts it to
 * and from JSON with Newtonsoft.Json.
 */
using Newtonsoft.Json;
using System;
using System.Linq;

namespace SeldaVik.Core.Serialization.Graph
{
    public class PatchDTO
    {
        [JsonProperty("PatchType")]
        public string PatchType { get; set; }

        [JsonProperty("Version")]
        public string Version { get; set; }

        [JsonProperty("Nodes")]
        public NodeDTO[] Nodes { get; set; }

        [JsonProperty("Groups")]
        public NodeGroupDTO[] Groups { get; set; }

        [JsonProperty("Patches")]
        public NodeDTO[] Patches { get; set; }

        [JsonProperty("Links")]
        public LinkDTO[] Links { get; set; }

        /// <summary>
        /// Clones each element into new arrays in the same order, and ResetIds relies on that order
        /// to pair source and copy by index. All four arrays must be non-null.
        /// </summary>
        public PatchDTO Clone()
        {
            return new PatchDTO()
            {
                PatchType = this.PatchType,
                Version = this.Version,
                Nodes = this.Nodes.Select(n => n.Clone()).ToArray(),
                Groups = this.Groups.Select(g => g.Clone()).ToArray(),
                Patches = this.Patches.Select(n => n.Clone()).ToArray(),
                Links = this.Links.Select(l => l.Clone()).ToArray()
            };
        }

        public string AsString(bool indented)
        {
            return JsonConvert.SerializeObject(this, indented == true ? Formatting.Indented : Formatting.None);
        }

        /// <summary>
        /// A document with no Version field is given "0.5", so later code always sees a version
        /// string. Arrays missing from the JSON stay null.
        /// </summary>
        public static PatchDTO LoadFromString(string json)
        {
            var result = JsonConvert.DeserializeObject<PatchDTO>(json);
            if (result.Version == null)
            {
                result.Version = "0.5";
            }

            return result;
        }
    }
}
