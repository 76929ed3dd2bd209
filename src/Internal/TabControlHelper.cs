using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace BelneLia.TorroRex.GridControls.Internal
{
    /// <summary>
    /// Shows the grid controls of a <see cref="GridControlPanel"/> as the tabs of the tab control in
    /// its template, and keeps the tabs, the selected tab and the panel's active grid control in step.
    /// </summary>
    /// <remarks>
    /// The tab control holds one tab per grid, in the order of <see cref="GridControlPanel.GridControls"/>,
    /// followed by the post tab, which adds a new grid when clicked and is never selected.
    /// </remarks>
    internal class TabControlHelper
    {
        /// <summary>
        /// The name of the <see cref="TabControl"/> part in the panel's template.
        /// </summary>
        public const string TabControlPartName = "PART_TabControl";

        private readonly GridControlPanel _panel;

        private ObservableCollection<GridControl> _gridControls;

        private TabControl _tabControl;

        private TabItem _postTabItem;

        /// <summary>
        /// True while this helper changes the tabs or the selected tab itself, so the selection
        /// changes that causes are not taken as the user's choice.
        /// </summary>
        private bool _isSynchronizing;

        public TabControlHelper(GridControlPanel panel)
        {
            if (null == panel)
            {
                throw new ArgumentNullException("panel");
            }

            _panel = panel;

            // Runs before handlers added later, so the selected tab has followed the new active
            // grid by the time they see the event.
            _panel.ActiveGridControlChanged += this.Panel_ActiveGridControlChanged;
        }

        /// <summary>
        /// Takes the tab control from the newly applied template and fills it with the tabs.
        /// </summary>
        public void InitializeOnTemplateApplied()
        {
            // The panel sets GridControls after creating this helper, so the collection is taken
            // here, and taken again should the panel hold another one by now.
            if (_gridControls != _panel.GridControls)
            {
                if (_gridControls != null)
                {
                    _gridControls.CollectionChanged -= this.GridControls_CollectionChanged;
                }

                _gridControls = _panel.GridControls;
                if (_gridControls != null)
                {
                    _gridControls.CollectionChanged += this.GridControls_CollectionChanged;
                }
            }

            // A template applied again brings a new tab control; the old one lets go of the grids.
            if (_tabControl != null)
            {
                _tabControl.SelectionChanged -= this.TabControl_SelectionChanged;
                this.ClearTabItems();
            }

            _tabControl = _panel.Template == null
                ? null
                : _panel.Template.FindName(TabControlPartName, _panel) as TabControl;
            if (_tabControl == null)
            {
                return;
            }

            _tabControl.SelectionChanged += this.TabControl_SelectionChanged;
            this.RebuildTabItems();
            this.UpdateActiveGridControl(0);
        }

        #region Tabs

        private TabItem CreateGridTabItem(GridControl gridControl)
        {
            // The header is an element of its own, so the context menu belongs to the header only
            // and not to the grid shown as the tab's content.
            TextBlock header = new TextBlock();
            header.SetBinding(
                TextBlock.TextProperty,
                new Binding()
                {
                    Source = gridControl,
                    Path = new PropertyPath(GridControl.TitleProperty)
                });
            header.SetBinding(
                FrameworkElement.ContextMenuProperty,
                new Binding()
                {
                    Source = _panel,
                    Path = new PropertyPath(GridControlPanel.HeaderContextMenuProperty)
                });

            TabItem tabItem = new TabItem()
            {
                Header = header,
                Content = gridControl
            };

            // A right click makes the grid active first, so the header context menu's commands
            // work on the grid whose tab was clicked.
            tabItem.PreviewMouseRightButtonDown += this.GridTabItem_PreviewMouseRightButtonDown;
            return tabItem;
        }

        private TabItem CreatePostTabItem()
        {
            // Tabs are selected through keyboard focus, so a tab that cannot take focus cannot be
            // selected by the mouse or the keyboard.
            TabItem tabItem = new TabItem()
            {
                Focusable = false
            };
            tabItem.SetBinding(
                HeaderedContentControl.HeaderProperty,
                new Binding()
                {
                    Source = _panel,
                    Path = new PropertyPath(GridControlPanel.PostTabItemTextProperty)
                });
            tabItem.PreviewMouseLeftButtonDown += this.PostTabItem_PreviewMouseLeftButtonDown;
            return tabItem;
        }

        private void RebuildTabItems()
        {
            bool wasSynchronizing = _isSynchronizing;
            _isSynchronizing = true;
            try
            {
                this.ClearTabItems();
                foreach (GridControl gridControl in _gridControls)
                {
                    _tabControl.Items.Add(this.CreateGridTabItem(gridControl));
                }

                _postTabItem = this.CreatePostTabItem();
                _tabControl.Items.Add(_postTabItem);
            }
            finally
            {
                _isSynchronizing = wasSynchronizing;
            }
        }

        private void ClearTabItems()
        {
            // A grid can be the content of one tab only, so the tabs let go of it before it goes
            // into another tab.
            this.RemoveTabItems(0, _tabControl.Items.Count);
        }

        private void RemoveTabItems(int index, int count)
        {
            for (int i = 0; i < count; i++)
            {
                ((TabItem)_tabControl.Items[index]).Content = null;
                _tabControl.Items.RemoveAt(index);
            }
        }

        private TabItem FindGridTabItem(GridControl gridControl)
        {
            if (gridControl != null)
            {
                foreach (TabItem tabItem in _tabControl.Items)
                {
                    if (tabItem != _postTabItem && tabItem.Content == gridControl)
                    {
                        return tabItem;
                    }
                }
            }

            return null;
        }

        #endregion // Tabs

        #region Selection

        /// <summary>
        /// Selects the tab of the active grid control, or no tab if it has none.
        /// </summary>
        private void SelectActiveGridTab()
        {
            if (_tabControl == null)
            {
                return;
            }

            bool wasSynchronizing = _isSynchronizing;
            _isSynchronizing = true;
            try
            {
                _tabControl.SelectedItem = this.FindGridTabItem(_panel.ActiveGridControl);
            }
            finally
            {
                _isSynchronizing = wasSynchronizing;
            }
        }

        /// <summary>
        /// Selects the tab of the active grid control. When no grid is active, or the active grid
        /// is no longer one of the panel's grids (it was removed), the grid now at the given index,
        /// or the last one, becomes active instead; with no grids left, none is active.
        /// </summary>
        private void UpdateActiveGridControl(int index)
        {
            GridControl active = _panel.ActiveGridControl;
            GridControl next = active;
            if (active == null || !_gridControls.Contains(active))
            {
                next = _gridControls.Count == 0
                    ? null
                    : _gridControls[Math.Max(0, Math.Min(index, _gridControls.Count - 1))];
            }

            if (next != active)
            {
                // The changed event then selects its tab.
                _panel.SetCurrentValue(GridControlPanel.ActiveGridControlProperty, next);
            }
            else
            {
                this.SelectActiveGridTab();
            }
        }

        #endregion // Selection

        #region Event handlers

        private void GridControls_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (_tabControl == null)
            {
                return;
            }

            // The tabs stand at the same indexes as their grids. The tab control selects another
            // tab by itself when the selected one is removed; that is not taken as a choice, and
            // the selection is set right afterwards.
            bool wasSynchronizing = _isSynchronizing;
            _isSynchronizing = true;
            try
            {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        for (int i = 0; i < e.NewItems.Count; i++)
                        {
                            _tabControl.Items.Insert(
                                e.NewStartingIndex + i,
                                this.CreateGridTabItem((GridControl)e.NewItems[i]));
                        }

                        break;

                    case NotifyCollectionChangedAction.Remove:
                        this.RemoveTabItems(e.OldStartingIndex, e.OldItems.Count);
                        break;

                    case NotifyCollectionChangedAction.Move:
                        TabItem tabItem = (TabItem)_tabControl.Items[e.OldStartingIndex];
                        _tabControl.Items.RemoveAt(e.OldStartingIndex);
                        _tabControl.Items.Insert(e.NewStartingIndex, tabItem);
                        break;

                    default:
                        // Replace and Reset (Clear).
                        this.RebuildTabItems();
                        break;
                }
            }
            finally
            {
                _isSynchronizing = wasSynchronizing;
            }

            // A removed active grid is followed by the grid that took its place, or by the one
            // before it when it was the last.
            this.UpdateActiveGridControl(e.OldStartingIndex);
        }

        private void Panel_ActiveGridControlChanged(object sender, RoutedPropertyChangedEventArgs<GridControl> e)
        {
            // The event bubbles, so only the panel's own change counts.
            if (e.OriginalSource == _panel)
            {
                this.SelectActiveGridTab();
            }
        }

        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection changes of the selectors inside the grids bubble up to here as well.
            if (_isSynchronizing || e.OriginalSource != _tabControl)
            {
                return;
            }

            TabItem selected = _tabControl.SelectedItem as TabItem;
            if (selected == null || selected == _postTabItem)
            {
                // Only the tab control itself selects the post tab (for instance the first tab
                // when there is no grid tab); the tab of the active grid is selected again.
                this.SelectActiveGridTab();
            }
            else
            {
                _panel.SetCurrentValue(GridControlPanel.ActiveGridControlProperty, selected.Content);
            }
        }

        private void GridTabItem_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            _panel.SetCurrentValue(GridControlPanel.ActiveGridControlProperty, ((TabItem)sender).Content);
        }

        private void PostTabItem_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The click adds a new grid, whose tab becomes the selected one, instead of selecting
            // the post tab.
            e.Handled = true;
            if (GridControlPanel.AddNewGridCommand.CanExecute(null, _panel))
            {
                GridControlPanel.AddNewGridCommand.Execute(null, _panel);
            }
        }

        #endregion // Event handlers
    }
}
