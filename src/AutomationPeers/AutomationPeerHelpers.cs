using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Media;

namespace BelneLia.TorroRex.GridControls.AutomationPeers
{
    /// <summary>
    /// Settings and tree helpers shared by the grid's automation peers.
    /// </summary>
    public static class AutomationPeerHelpers
    {
        /// <summary>
        /// Gets or sets a value indicating whether the grid's rows and cells create the custom
        /// automation peers of this namespace. The default is <see langword="true"/>: the grid's
        /// columns create no cell content of their own, so the stock WPF peers can tell an automation
        /// client neither the name nor the value of a cell. Set it to <see langword="false"/> to get
        /// the stock WPF peers instead. An element keeps the peer it created first, so the value
        /// should be set before the first automation client connects.
        /// </summary>
        public static bool UseCustomAutomationPeers { get; set; } = true;

        /// <summary>
        /// Returns the first descendant of the specific type in the visual tree, searched level by
        /// level, so the nearest one wins over one nested deeper (for example a row's own cells
        /// presenter over one inside its details).
        /// </summary>
        /// <typeparam name="T">The type of the descendant, which may also be a subclass of it.</typeparam>
        /// <param name="parent">The element whose descendants are searched; it is not tested itself.</param>
        /// <returns>The descendant found, or <see langword="null"/> when none exists or the parent is null.</returns>
        public static T GetVisualChild<T>(Visual parent) where T : class
        {
            if (parent == null)
            {
                return null;
            }

            Queue<DependencyObject> pending = new Queue<DependencyObject>();
            pending.Enqueue(parent);

            while (pending.Count > 0)
            {
                DependencyObject current = pending.Dequeue();
                int count = VisualTreeHelper.GetChildrenCount(current);
                for (int i = 0; i < count; i++)
                {
                    DependencyObject child = VisualTreeHelper.GetChild(current, i);
                    T target = child as T;
                    if (target != null)
                    {
                        return target;
                    }

                    pending.Enqueue(child);
                }
            }

            return null;
        }

        /// <summary>
        /// Sets a cell's value from text the way a drop onto the cell does: read-only cells and text
        /// the cell cannot parse are rejected with the exceptions UI Automation expects.
        /// </summary>
        /// <param name="cell">The cell to change.</param>
        /// <param name="value">The new value as text.</param>
        internal static void SetCellValue(IDataCell cell, string value)
        {
            if (cell == null || cell.IsReadOnly)
            {
                throw new ElementNotEnabledException();
            }

            if (!cell.CanParse(value))
            {
                throw new ArgumentException("The text cannot be converted to a value of the cell.", "value");
            }

            cell.Parse(value);
        }
    }
}
