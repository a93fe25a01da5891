/*
 * Builds a forest of JsonFormatNode objects from flat format rows and offers two walks over it.
 * The constructor sorts rows by FieldOrderID and links each row to its parent through a dictionary
 * keyed on that id, so a parent must sort before its children. The public generic enumerator
 * yields only the nodes whose Parent is null. The IEnumerableTree enumerator yields each of those
 * nodes followed by its whole subtree, depth first.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using Calmeria.Cargo.Integration.Export;

namespace Calmeria.Service.Integration.Export;

public class JsonFormatTree : IEnumerable<JsonFormatNode>, IEnumerableTree
{
    public JsonFormatTree(IEnumerable<ExportSetupJsonFormatCargo> formatCargos)
    {
        // Sorting first means a parent with a smaller FieldOrderID is already in the dictionary
        // when its child arrives. A child whose parent sorts later, or is absent, makes the
        // indexer throw KeyNotFoundException, and a repeated FieldOrderID makes Add throw. Empty
        // input leaves an empty tree.
        var formatCargoList = formatCargos.OrderBy(x => x.FieldOrderID).ToList();
        _nodeDictionary = new Dictionary<int, JsonFormatNode>(formatCargoList.Count);
        var isFirstNode = true;

        foreach (var cargo in formatCargoList)
        {
            // The lowest-ordered row always becomes a top node, even when its ParentFieldOrderID
            // is above zero.
            if (isFirstNode)
            {
                isFirstNode = false;
                var node = JsonFormatNode.CreateTopNode(cargo);
                _nodeDictionary.Add(cargo.FieldOrderID, node);
                continue;
            }

            // A ParentFieldOrderID of zero or less marks a further top node.
            if (cargo.ParentFieldOrderID > 0)
            {
                var node = _nodeDictionary[cargo.ParentFieldOrderID].AddChild(cargo);
                _nodeDictionary.Add(cargo.FieldOrderID, node);
            }
            else
            {
                var node = JsonFormatNode.CreateTopNode(cargo);
                _nodeDictionary.Add(cargo.FieldOrderID, node);
            }
        }
    }


    /// <summary>
    /// Tree walk that yields each top node, then each of its descendants depth first.
    /// </summary>
    IEnumerator IEnumerableTree.GetEnumerator()
    {
        // Top nodes are sorted by FieldOrderID again because the order in which a dictionary
        // enumerates is not guaranteed.
        var nodes = _nodeDictionary.Where(x => x.Value.Parent == null)
            .OrderBy(x => x.Value.JsonFormat.FieldOrderID).Select(x => x.Value);

        foreach (var node in nodes)
        {
            yield return node;
            foreach (var item in Descendants(node))
            {
                yield return item;
            }
        }
    }

    public IEnumerator<JsonFormatNode> GetEnumerator()
    {
        // Yields only the nodes whose Parent is null; children are reached through each node's
        // Children.
        foreach (var item in _nodeDictionary.Where(x => x.Value.Parent == null).OrderBy(x => x.Value.JsonFormat.FieldOrderID).Select(x => x.Value))
        {
            yield return item;
        }
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    /// <summary>
    /// This is a recursive pre-order walk, so each child is yielded just before its own
    /// descendants.
    /// </summary>
    private static IEnumerable<JsonFormatNode> Descendants(JsonFormatNode node)
    {
        foreach (var child in node.Children)
        {
            yield return child;

            foreach (var descendant in Descendants(child))
            {
                yield return descendant;
            }
        }
    }

    private readonly Dictionary<int, JsonFormatNode> _nodeDictionary;
}
