using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace Torrimex.Toolkit.PersistentCollections
{
    #region Contracts
    /// <summary>
    /// An item kept as one line of text; a container also lists the items stored under it.
    /// </summary>
    public interface IPersistentItem
    {
        string Persist();
        ICollection Children { get; }
    }

    /// <summary>
    /// Rebuilds an item from its line and attaches it to its parent (null for a top item).
    /// Returns null for a line it does not know.
    /// </summary>
    public interface IPersistentItemBuilder
    {
        IPersistentItem Build(string line, IPersistentItem parent);
    }

    public delegate void AddToContainer(IPersistentItem item);
    #endregion

    #region FileStorage
    /// <summary>
    /// Plain text file of items, one a line; the children of a top item follow it indented by a tab.
    /// </summary>
    public class FileStorage
    {
        private string _FileName;
        private Predicate<IPersistentItem> _Filter;

        public FileStorage(string fileName, AddToContainer add, IPersistentItemBuilder builder, Predicate<IPersistentItem> filter)
        {
            _FileName = fileName;
            _Filter = filter;
            // Without a file the storage starts empty; the filter is still kept for Save.
            if (!File.Exists(fileName))
            {
                return;
            }

            IPersistentItem top = null;
            foreach (string line in File.ReadAllLines(fileName))
            {
                // A leading tab marks a child of the most recent top line.
                bool isChild = line.StartsWith("\t");
                IPersistentItem item = null;
                try
                {
                    // Children are attached by the builder through the parent argument. Only top
                    // items reach add. Exceptions other than FormatException escape.
                    item = builder.Build(line.TrimStart('\t'), isChild ? top : null);
                }
                catch (FormatException)
                {
                    // a damaged line is skipped
                }
                if (!isChild)
                {
                    // points after a damaged route line belong to no route
                    if (top != null)
                    {
                        // A top item is added only when the next top line or the end of the file
                        // is reached, after all its children were built.
                        add(top);
                    }
                    // A null here, from a damaged or unknown line, gives its children a null
                    // parent.
                    top = item;
                }
            }
            if (top != null)
            {
                add(top);
            }
        }

        /// <summary>Writes every item (and child) the filter passes, replacing the file.</summary>
        public void Save(ICollection items)
        {
            List<string> lines = new List<string>();
            foreach (IPersistentItem item in items)
            {
                // A top item the filter rejects also drops all its children.
                if (!_Filter(item))
                {
                    continue;
                }
                lines.Add(item.Persist());
                if (item.Children != null)
                {
                    foreach (IPersistentItem child in item.Children)
                    {
                        if (_Filter(child))
                        {
                            // Only one level of children is written.
                            lines.Add("\t" + child.Persist());
                        }
                    }
                }
            }
            // The whole file is written aside and then moved over the old one, so a failed write
            // leaves the previous file whole.
            string tmp = _FileName + ".tmp";
            File.WriteAllLines(tmp, lines);
            File.Move(tmp, _FileName, true);
        }
    }
    #endregion
}
