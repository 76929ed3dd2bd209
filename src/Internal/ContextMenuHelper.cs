/*
 * Builds the grid's default right-click menu. DoDefaultContextMenu finds where the click landed,
 * and PrepareDefaultContextMenu fills a fresh menu with items for that area according to the
 * grid's Allow flags and sorting mode. The grid then raises its opening notification so handlers
 * can change the items, and the menu opens only if any items remain. Each item is bound to a
 * GridControl routed command with the grid as command target and, for column items, the clicked
 * data column as parameter.
 */
using System.Windows;
using System.Windows.Controls;
using BelneLia.TorroRex.GridControls.EventArgs;
using BelneLia.TorroRex.GridControls.Properties;

namespace BelneLia.TorroRex.GridControls.Internal
{
    internal static class ContextMenuHelper
    {
        /// <summary>
        /// Entry point for a context-menu request on the grid; it does nothing when there is no
        /// inner DataGrid.
        /// </summary>
        public static void DoDefaultContextMenu(GridControl gc,
            System.Windows.RoutedEventArgs e)
        {
            if (gc.DataGrid == null)
            {
                return;
            }

            DependencyObject sourceObject = e.OriginalSource as DependencyObject;
            // Each request gets a new, empty menu, so items never carry over from an earlier
            // opening.
            DefaultContextMenuEventArgs dcme = new DefaultContextMenuEventArgs(
                gc, new ContextMenu(), e, GridControl.DefaultContextMenuOpeningEvent, gc);

            // A click anywhere inside a column header places the menu against the header control
            // itself rather than against the inner element that was hit.
            var headerCellControl = GridControlHelper.GetAncestor<DataColumnHeaderControl>(sourceObject, gc);
            if (headerCellControl != null)
            {
                InternalOpenDefaultContextMenu(gc, dcme, headerCellControl);
                return;
            }

            // Other clicks place the menu at the hit element, or leave placement unset when that
            // element is not a UIElement.
            InternalOpenDefaultContextMenu(gc, dcme, sourceObject as UIElement);
        }

        private static void InternalOpenDefaultContextMenu(
            GridControl gc, DefaultContextMenuEventArgs args, UIElement placementTarget)
        {
            PrepareDefaultContextMenu(gc, args);
            // Raised after the default items are added, so handlers see, and can edit, the full
            // list.
            gc.OnDefaultContextMenuOpening(args);
            // An empty menu is not opened, and the original event is then left unhandled.
            if (args.DefaultContextMenu.HasItems)
            {
                if (placementTarget != null)
                {
                    args.DefaultContextMenu.PlacementTarget = placementTarget;
                }

                args.DefaultContextMenu.IsOpen = true;
                // Marking the original event as handled stops it from routing further once this
                // menu is shown.
                args.OriginalEventArgs.Handled = true;
            }
        }

        private static void PrepareDefaultContextMenu(GridControl gc, DefaultContextMenuEventArgs args)
        {
            if (gc == null || args == null || gc.DataGrid == null || gc.DataSource == null)
            {
                return;
            }

            // The click areas are tested in this order, and only the first match adds items.
            if (args.IsOpenFromHeaderPrefixArea)
            {
                AddOnHeaderPrefixArea(gc, args);
                return;
            }

            if (args.IsOpenFromColumnHeader)
            {
                AddOnColumnHeader(gc, args);
                return;
            }

            if (args.IsOpenFromRowHeader)
            {
                AddOnRowHeader(gc, args);
                return;
            }

            if (args.IsOpenFromGridCell)
            {
                AddOnCell(gc, args);
                return;
            }
        }

        private static void AddOnHeaderPrefixArea(GridControl gc, DefaultContextMenuEventArgs args)
        {
            // Checkable item whose tick mirrors whether everything is currently selected.
            if (gc.AllowSelectAll)
            {
                args.DefaultContextMenu.Items.Add(new System.Windows.Controls.MenuItem
                {
                    IsCheckable = true,
                    IsChecked = gc.InternalSelectionHelper.IsAllSelected,
                    Command = GridControl.SelectAllCommand,
                    CommandTarget = gc
                });
            }

            if (gc.AllowColumnChooser)
            {
                // Each separator is added only when the menu already has items, so groups are
                // divided but the menu never starts with a separator; the same rule holds for
                // every group below.
                if (args.DefaultContextMenu.Items.Count > 0)
                {
                    args.DefaultContextMenu.Items.Add(new System.Windows.Controls.Separator());
                }

                args.DefaultContextMenu.Items.Add(new System.Windows.Controls.MenuItem
                {
                    Icon = new System.Windows.Controls.Image
                    {
                        Source = ImageSourceHelper.FieldChooser16
                    },
                    Command = GridControl.DisplayColumnChooserCommand,
                    CommandTarget = gc
                });
            }
        }

        private static void AddOnColumnHeader(GridControl gc, DefaultContextMenuEventArgs args)
        {
            // The header's column is cast to GridControlColumn to reach the data column that the
            // commands act on.
            var dataColumn = ((GridControlColumn)args.SourceColumnHeader.Column).DataColumn;

            if (gc.AllowSelectColumn)
            {
                args.DefaultContextMenu.Items.Add(new System.Windows.Controls.MenuItem
                {
                    IsCheckable = true,
                    IsChecked = gc.InternalSelectionHelper.IsColumnSelected(dataColumn),
                    Command = GridControl.SelectColumnCommand,
                    CommandTarget = gc,
                    CommandParameter = dataColumn
                });
            }

            // Sorting items appear only when the grid allows sorting and this column can be
            // sorted.
            if (gc.SortingMode != SortingMode.NotAllowed && dataColumn.CanSorting)
            {
                if (args.DefaultContextMenu.Items.Count > 0)
                {
                    args.DefaultContextMenu.Items.Add(new System.Windows.Controls.Separator());
                }

                args.DefaultContextMenu.Items.Add(new System.Windows.Controls.MenuItem
                {
                    Icon = new System.Windows.Controls.Image
                    {
                        Source = ImageSourceHelper.SortAscend16
                    },
                    Command = GridControl.SortAscendingCommand,
                    CommandTarget = gc,
                    CommandParameter = dataColumn
                });

                args.DefaultContextMenu.Items.Add(new System.Windows.Controls.MenuItem
                {
                    Icon = new System.Windows.Controls.Image
                    {
                        Source = ImageSourceHelper.SortDescend16
                    },
                    Command = GridControl.SortDescendingCommand,
                    CommandTarget = gc,
                    CommandParameter = dataColumn
                });

                args.DefaultContextMenu.Items.Add(new System.Windows.Controls.MenuItem
                {
                    Icon = new System.Windows.Controls.Image
                    {
                        Source = ImageSourceHelper.SortClear16
                    },
                    Command = GridControl.RemoveSortingCommand,
                    CommandTarget = gc,
                    CommandParameter = dataColumn
                });

                // Clearing all sortings is offered only in multi-column mode, where more than one
                // sort can be active.
                if (gc.SortingMode == SortingMode.AllowMultipleColumnsSorting)
                {
                    args.DefaultContextMenu.Items.Add(new System.Windows.Controls.MenuItem
                    {
                        Command = GridControl.ClearSortingsCommand,
                        CommandTarget = gc,
                        CommandParameter = dataColumn
                    });
                }
            }

            // Freeze and unfreeze are both offered, whatever the column's current frozen state.
            if (gc.AllowColumnFreeze)
            {
                if (args.DefaultContextMenu.Items.Count > 0)
                {
                    args.DefaultContextMenu.Items.Add(new System.Windows.Controls.Separator());
                }

                args.DefaultContextMenu.Items.Add(new System.Windows.Controls.MenuItem
                {
                    Icon = new System.Windows.Controls.Image
                    {
                        Source = ImageSourceHelper.RecordsFreezeColumns16
                    },
                    Command = GridControl.FreezeColumnCommand,
                    CommandTarget = gc,
                    CommandParameter = dataColumn
                });

                args.DefaultContextMenu.Items.Add(new System.Windows.Controls.MenuItem
                {
                    Command = GridControl.UnfreezeColumnCommand,
                    CommandTarget = gc,
                    CommandParameter = dataColumn
                });
            }

            if (gc.AllowColumnChooser)
            {
                if (args.DefaultContextMenu.Items.Count > 0)
                {
                    args.DefaultContextMenu.Items.Add(new System.Windows.Controls.Separator());
                }

                args.DefaultContextMenu.Items.Add(new System.Windows.Controls.MenuItem
                {
                    Icon = new System.Windows.Controls.Image
                    {
                        Source = ImageSourceHelper.FieldChooser16
                    },
                    Command = GridControl.DisplayColumnChooserCommand,
                    CommandTarget = gc
                });
            }

            if (gc.AllowRecordFiltering)
            {
                if (args.DefaultContextMenu.Items.Count > 0)
                {
                    args.DefaultContextMenu.Items.Add(new System.Windows.Controls.Separator());
                }

                // The header text is chosen when the menu is built: the hide text if the filter
                // line is visible, and the show text otherwise.
                args.DefaultContextMenu.Items.Add(new System.Windows.Controls.MenuItem
                {
                    Header = (gc.FilterHeaderVisibility == Visibility.Visible)
                        ? Resources.GridControl_ContextMenu_HideRecordFilterLine
                        : Resources.GridControl_ContextMenu_ShowRecordFilterLine,
                    Command = GridControl.FilterHeaderCommand,
                    CommandTarget = gc
                });

                args.DefaultContextMenu.Items.Add(new System.Windows.Controls.MenuItem
                {
                    Header = Resources.GridControl_ContextMenu_ClearFilterings,
                    Command = GridControl.ClearAllFiltersCommand,
                    CommandTarget = gc
                });
            }
        }

        private static void AddOnRowHeader(GridControl gc, DefaultContextMenuEventArgs args)
        {
        }

        private static void AddOnCell(GridControl gc, DefaultContextMenuEventArgs args)
        {
        }
    }
}
