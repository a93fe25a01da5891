/*
 * Builds a tree of JSON format settings in which each node keeps its parent, its children and its
 * depth. CreateTopNode starts a tree at level 0, and AddChild attaches a new node one level
 * deeper, linking child and parent both ways.
 */
using System.Collections;
using System.Collections.Generic;
using Calmeria.Cargo.Integration.Export;

namespace Calmeria.Service.Integration.Export
{
    public class JsonFormatNode : IEnumerable<JsonFormatNode>
    {
        public JsonFormatNode Parent { get; private set; }
        public List<JsonFormatNode> Children { get; private set; } = new List<JsonFormatNode>();
        public ExportSetupJsonFormatCargo JsonFormat { get; private set; }
        /// <summary>
        /// 0 for the top node, and the parent's level plus one for each child.
        /// </summary>
        public int Level { get; private set; }

        public static JsonFormatNode CreateTopNode(ExportSetupJsonFormatCargo format)
        {
            var node = new JsonFormatNode
            {
                Parent = null,
                JsonFormat = format,
                Level = 0
            };
            return node;
        }

        public JsonFormatNode AddChild(ExportSetupJsonFormatCargo format)
        {
            var node = new JsonFormatNode
            {
                Parent = this,
                JsonFormat = format,
                Level = this.Level + 1
            };
            Children.Add(node);
            return node;
        }

        /// <summary>
        /// Yields only direct children, in the order they were added, not grandchildren.
        /// </summary>
        public IEnumerator<JsonFormatNode> GetEnumerator()
        {
            foreach (var child in Children)
            {
                yield return child;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
