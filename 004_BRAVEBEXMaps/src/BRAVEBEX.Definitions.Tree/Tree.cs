using Prism.Events;

namespace BRAVEBEX.Definitions.Tree
{
    /// <summary>A tree of items shown in a tree view (e.g. a vector dataset).</summary>
    public interface ITreeVM { }

    public interface ITreeItemVM { }

    /// <summary>Payload: tree and its selected item (null when the selection was cleared).</summary>
    public class ItemSelected : PubSubEvent<(ITreeVM treeVM, ITreeItemVM? treeItemVM)> { }

    /// <summary>Payload: tree and the item whose check state changed.</summary>
    public class ItemCheckStateChanged : PubSubEvent<(ITreeVM treeVM, ITreeItemVM treeItemVM)> { }

    /// <summary>Payload: tree whose opacity changed.</summary>
    public class OpacityChanged : PubSubEvent<ITreeVM> { }
}
