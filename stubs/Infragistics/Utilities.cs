// Stand-in for Infragistics.Windows.Utilities (Infragistics WPF editors are served by no package
// registry). Only the members that BelneLia.TorroRex.GridControls calls are here.
namespace Infragistics.Windows
{
    using System;
    using System.Windows;
    using System.Windows.Media;

    /// <summary>
    /// Visual tree helpers.
    /// </summary>
    public static class Utilities
    {
        /// <summary>
        /// Returns the first descendant of <paramref name="startingElement"/> in the visual tree that is
        /// of <paramref name="type"/> (or derives from it), breadth first, or null when there is none.
        /// </summary>
        /// <param name="startingElement">The element whose descendants are searched; it is not tested itself.</param>
        /// <param name="type">The type to look for.</param>
        /// <param name="recursive">True searches all levels below the element, false only its direct children.</param>
        public static DependencyObject GetDescendantFromType(DependencyObject startingElement, Type type, bool recursive)
        {
            if (startingElement == null || type == null)
            {
                return null;
            }

            var pending = new System.Collections.Generic.Queue<DependencyObject>();
            pending.Enqueue(startingElement);

            while (pending.Count > 0)
            {
                DependencyObject parent = pending.Dequeue();
                int count = VisualTreeHelper.GetChildrenCount(parent);
                for (int i = 0; i < count; i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                    if (type.IsInstanceOfType(child))
                    {
                        return child;
                    }

                    if (recursive)
                    {
                        pending.Enqueue(child);
                    }
                }
            }

            return null;
        }
    }
}
