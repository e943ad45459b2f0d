namespace ElvaVio.OfficeConnect.Windows.Wpf
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Media;

    /// <summary>
    /// Searches the visual tree above or below an element.
    /// </summary>
    public static class VisualTreeExtensions
    {
        /// <summary>
        /// Returns the element itself or its nearest ancestor of type T, or null (also for a null
        /// element). Content elements such as text runs are followed up through the logical tree.
        /// </summary>
        public static T FindVisualAncestor<T>(this DependencyObject element)
            where T : DependencyObject
        {
            while (element != null)
            {
                if (element is T match)
                {
                    return match;
                }

                element = element is Visual || element is System.Windows.Media.Media3D.Visual3D
                    ? VisualTreeHelper.GetParent(element)
                    : LogicalTreeHelper.GetParent(element);
            }

            return null;
        }

        /// <summary>
        /// Returns the nearest descendant of type T, searching level by level, or null.
        /// </summary>
        public static T FindVisualDescendant<T>(this DependencyObject element)
            where T : DependencyObject
        {
            if (element == null)
            {
                return null;
            }

            var pending = new Queue<DependencyObject>();
            pending.Enqueue(element);
            while (pending.Count > 0)
            {
                var current = pending.Dequeue();
                var count = VisualTreeHelper.GetChildrenCount(current);
                for (var i = 0; i < count; i++)
                {
                    var child = VisualTreeHelper.GetChild(current, i);
                    if (child is T match)
                    {
                        return match;
                    }

                    pending.Enqueue(child);
                }
            }

            return null;
        }
    }
}
