/*
 * Keeps a tree of item view models and reports its changes through a Prism event aggregator. The
 * tree publishes its own opacity and selection changes. Each item publishes its check-state change
 * by calling back into the tree, which it finds through its Parent chain. Only root items added
 * with AddItem get their tree set directly; deeper items reach it through their parents, so an
 * item whose chain does not end at such a root publishes nothing. Clearing the items resets the
 * selection first.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using BRAVEBEX.Definitions.General;
using BRAVEBEX.Definitions.Tree;
using Prism.Events;

namespace GenericViews.Tree
{
    /// <summary>
    /// Used as an item's check state; items start On.
    /// </summary>
    public enum CollectionVisibility
    {
        On,
        Off
    }

    /// <summary>A named attribute of a tree item.</summary>
    public record Attrib(string Name, string Value);

    /// <summary>
    /// View model of a tree: its root items, the selected item and the opacity of what it shows.
    /// Selection, opacity and item check changes are published as <see cref="ItemSelected"/>,
    /// <see cref="OpacityChanged"/> and <see cref="ItemCheckStateChanged"/>.
    /// </summary>
    public class TreeVM : QSINotifyPropertyChanged, ITreeVM
    {
        readonly IEventAggregator _eventAggregator;
        readonly ObservableCollection<TreeItemVM> _items = new();
        string _name = "";
        double _opacity = 1.0;
        TreeItemVM? _selected;

        public TreeVM(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
            // Read-only view over _items, so callers change the root items only through AddItem
            // and ClearItems, which keep Tree and Selected in step with the collection.
            Items = new ReadOnlyObservableCollection<TreeItemVM>(_items);
        }

        public string Name { get => _name; set => SetProperty(ref _name, value); }

        /// <summary>Names of the item attributes shown as columns.</summary>
        public List<string> ItemAttributeNames { get; set; } = new();

        public ReadOnlyObservableCollection<TreeItemVM> Items { get; }

        public double Opacity
        {
            get => _opacity;
            set
            {
                // Publishes only when SetProperty reports a change, so setting the same opacity
                // twice sends one event.
                if (SetProperty(ref _opacity, value))
                {
                    _eventAggregator.GetEvent<OpacityChanged>().Publish(this);
                }
            }
        }

        public TreeItemVM? Selected
        {
            get => _selected;
            set
            {
                if (SetProperty(ref _selected, value))
                {
                    // The payload pairs this tree with the new item, which is null after
                    // ClearItems.
                    _eventAggregator.GetEvent<ItemSelected>().Publish((this, value));
                }
            }
        }

        public void AddItem(TreeItemVM item)
        {
            item.Tree = this;
            _items.Add(item);
        }

        public void ClearItems()
        {
            // Cleared before the items, so no removed item stays selected, and ItemSelected goes
            // out with null if an item was selected.
            Selected = null;
            _items.Clear();
        }

        internal void OnItemCheckStateChanged(TreeItemVM item)
        {
            _eventAggregator.GetEvent<ItemCheckStateChanged>().Publish((this, item));
        }
    }

    public class TreeItemVM : QSINotifyPropertyChanged, ITreeItemVM
    {
        TreeVM? _tree;
        CollectionVisibility _isChecked = CollectionVisibility.On;
        bool _isExpanded;

        public TreeItemVM(TreeItemVM? parent, IReadOnlyList<Attrib> attributes)
        {
            Parent = parent;
            Attributes = attributes;
        }

        public TreeItemVM? Parent { get; }
        public IReadOnlyList<Attrib> Attributes { get; }
        public ObservableCollection<TreeItemVM> ChildItems { get; } = new();

        /// <summary>The tree the item belongs to, through its root item.</summary>
        internal TreeVM? Tree { get => _tree ?? Parent?.Tree; set => _tree = value; }

        public CollectionVisibility IsChecked
        {
            get => _isChecked;
            set
            {
                if (SetProperty(ref _isChecked, value))
                {
                    // An item without a tree changes its state without publishing.
                    Tree?.OnItemCheckStateChanged(this);
                }
            }
        }

        public bool IsExpanded { get => _isExpanded; set => SetProperty(ref _isExpanded, value); }

        /// <summary>
        /// Only adds to ChildItems; the child's Parent, and so its tree, comes from the child's own
        /// constructor.
        /// </summary>
        public void AddChild(TreeItemVM child) => ChildItems.Add(child);
    }
}
