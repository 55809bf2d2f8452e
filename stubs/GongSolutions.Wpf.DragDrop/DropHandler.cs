// Stand-in for gong-wpf-dragdrop (not served here): only the members this project calls, written from its callers.
using System.Collections;
using System.Windows;

namespace GongSolutions.Wpf.DragDrop;

public interface IDropInfo
{
    object Data { get; }

    IEnumerable TargetCollection { get; }

    int InsertIndex { get; }

    DragDropEffects Effects { get; set; }
}

public interface IDropTarget
{
    void DragOver(IDropInfo dropInfo);

    void Drop(IDropInfo dropInfo);
}

public class DropInfo : IDropInfo
{
    public DropInfo(object data, IEnumerable targetCollection, int insertIndex)
    {
        Data = data;
        TargetCollection = targetCollection;
        InsertIndex = insertIndex;
    }

    public object Data { get; }

    public IEnumerable TargetCollection { get; }

    public int InsertIndex { get; }

    public DragDropEffects Effects { get; set; }
}

// Moves the dragged items to the insert position; items already in the target list are reordered.
public class DefaultDropHandler : IDropTarget
{
    /// <summary>
    /// Only Move or None is set here, while the library's handler offers Copy when Ctrl is held and
    /// also sets an insert adorner.
    /// </summary>
    public virtual void DragOver(IDropInfo dropInfo)
    {
        dropInfo.Effects = CanAcceptData(dropInfo) ? DragDropEffects.Move : DragDropEffects.None;
    }

    public virtual void Drop(IDropInfo dropInfo)
    {
        if (!CanAcceptData(dropInfo))
        {
            return;
        }

        var list = (IList)dropInfo.TargetCollection;
        var insertIndex = Math.Min(dropInfo.InsertIndex, list.Count);

        // Items come only from Data, and unlike the library on a move, nothing is taken out of a
        // separate source list.
        foreach (var item in ExtractData(dropInfo.Data))
        {
            var oldIndex = list.IndexOf(item);
            if (oldIndex >= 0)
            {
                list.RemoveAt(oldIndex);
                if (oldIndex < insertIndex)
                {
                    insertIndex--;
                }
            }

            list.Insert(insertIndex++, item);
        }
    }

    private static bool CanAcceptData(IDropInfo dropInfo)
    {
        if (dropInfo?.Data == null || dropInfo.TargetCollection is not IList { IsReadOnly: false, IsFixedSize: false } list)
        {
            return false;
        }

        var itemType = list.GetType().GetInterfaces()
            .FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IList<>))?
            .GetGenericArguments()[0];

        return ExtractData(dropInfo.Data).All(item => item != null && (itemType == null || itemType.IsInstanceOfType(item)));
    }

    private static IEnumerable<object> ExtractData(object data) =>
        data is IEnumerable items and not string ? items.Cast<object>() : new[] { data };
}
