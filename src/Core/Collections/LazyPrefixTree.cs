/*
 * Stores items in a character trie and looks them up by key. LazyPrefixTreeNode.Add walks a char
 * array one position per level and creates a child node only when a character has none yet. It
 * then marks the node at the key's end with the item. The extension methods walk the same path
 * without changing it: Exists and Find stop at the key's end, while StartsWith visits every item
 * below the prefix. Each call carries the key position as index, so the extension methods start at
 * the root with index 0 by default.
 */
namespace SeldaVik.Core.Collections
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;

    [ComVisible(false)]
    public static class LazyPrefixTreeExtensions
    {
        /// <summary>
        /// Returns false as soon as a character has no child. A node reached at the key's end
        /// counts only if ContainsData is set, so "ca" yields false when only "cat" was added.
        /// </summary>
        public static bool Exists<T>(this LazyPrefixTreeNode<T> node, char[] keys, int index = 0)
        {
            if (index == keys.Length)
            {
                return node.ContainsData;
            }

            if (!node.Children.ContainsKey(keys[index]))
            {
                return false;
            }

            return node.Children[keys[index]]
                .Exists(keys, index + 1);
        }

        public static bool Find<T>(this LazyPrefixTreeNode<T> node, char[] keys, Action<T> itemAction, int index = 0)
        {
            if (index == keys.Length)
            {
                if (node.ContainsData)
                {
                    itemAction(node.Data);
                    return true;
                }

                return false;
            }

            if (!node.Children.ContainsKey(keys[index]))
            {
                return false;
            }

            return node.Children[keys[index]]
                .Find(keys, itemAction, index + 1);
        }

        public static void StartsWith<T>(this LazyPrefixTreeNode<T> node, char[] keys, Action<T> itemAction, int index = 0)
        {
            if (index == keys.Length)
            {
                // An empty prefix reaches this at the root and so visits every stored item.
                ApplyRecursive(node, keys, itemAction, index);
                return;
            }

            if (!node.Children.ContainsKey(keys[index]))
            {
                return;
            }

            node.Children[keys[index]]
                    .StartsWith(keys, itemAction, index + 1);
        }

        private static void ApplyRecursive<T>(this LazyPrefixTreeNode<T> node, char[] keys, Action<T> itemAction, int index = 0)
        {
            // Visits a node before its children; the order among siblings follows the dictionary's
            // enumeration, not character order.
            if (node.ContainsData)
            {
                itemAction(node.Data);
            }

            foreach (var child in  node.Children.Values)
            {
                child.ApplyRecursive(keys, itemAction, index + 1);
            }
        }
    }


    [ComVisible(false)]
    public sealed class LazyPrefixTreeNode<TItem>
    {
        private Dictionary<char, LazyPrefixTreeNode<TItem>> children;
        public TItem Data;
        public bool ContainsData;

        public LazyPrefixTreeNode()
        {
            this.children = new Dictionary<char, LazyPrefixTreeNode<TItem>>();
        }

        public IReadOnlyDictionary<char, LazyPrefixTreeNode<TItem>> Children => this.children;

        public void Add(char[] keys, int index, TItem data)
        {
            if (index == keys.Length)
            {
                // Adding the same key again overwrites the stored item rather than keeping both.
                this.Data = data;
                this.ContainsData = true;
                return;
            }

            if (!this.children.ContainsKey(keys[index]))
            {
                this.children.Add(keys[index], new LazyPrefixTreeNode<TItem>());
            }

            this.children[keys[index]]
                .Add(keys, index + 1, data);
        }
    }
}
