/*
 * Describes a grid cell by row, column and RectTransform, and an object that has a float order.
 */
using UnityEngine;

namespace WelneLio.UI.Controls
{
    public interface IGridCell
    {
        int Row { get; }
        int Column { get; }

        RectTransform RectTransform { get; }

    }

    public interface IOrderableObject
    {
        float Order { get; }
    }
}
