using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using BelneLia.TorroRex.GridControls.Layouts;

namespace BelneLia.TorroRex.GridControls.Example
{
    /// <summary>
    /// Starts a window holding a <see cref="GridControlPanel"/> with three grids: one with every
    /// feature on, one with a header spanning two columns (header spans turn reordering, filtering,
    /// freezing and the column chooser off) and one wide enough to load its columns in batches.
    /// Editing, sorting, filtering, selection, the clipboard, freezing, the column chooser, the
    /// context menus, row dragging and the tabs are reached through the library's own menus,
    /// commands and mouse handling (the tab headers' menu holds the panel's commands); the library
    /// has no command for layouts, printing or zoom, so a tool bar starts those.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// The layout last saved from each grid; a layout fits only the grid it was saved from.
        /// </summary>
        private static readonly Dictionary<GridControl, string> _savedLayouts = new Dictionary<GridControl, string>();

        [STAThread]
        private static void Main()
        {
            var panel = new GridControlPanel();
            panel.GridControls.Add(new GridControl { Title = "Samples", AllowRowReorder = true, DataSource = new SampleTable(12, 5, false) });
            panel.GridControls.Add(new GridControl { Title = "Header span", AllowRowReorder = true, DataSource = new SampleTable(12, 5, true) });
            panel.GridControls.Add(new GridControl { Title = "Wide", DataSource = new SampleTable(12, 120, false) });

            // The tab headers' menu runs the panel's own commands.
            var headerMenu = new ContextMenu();
            foreach (RoutedUICommand command in new[] { GridControlPanel.AddNewGridCommand, GridControlPanel.CloneCurrentGridCommand, GridControlPanel.RenameCurrentGridCommand, GridControlPanel.RemoveCurrentGridCommand })
            {
                headerMenu.Items.Add(new MenuItem { Command = command, CommandTarget = panel });
            }

            panel.HeaderContextMenu = headerMenu;

            var zoom = new Slider { Minimum = 0.5, Maximum = 2.0, Value = 1.0, Width = 120 };
            BindingOperations.SetBinding(panel, GridControlPanel.ZoomFactorProperty, new Binding("Value") { Source = zoom });

            var toolBar = new ToolBar();
            toolBar.Items.Add(CreateButton("Save layout", panel, grid => _savedLayouts[grid] = grid.SaveLayoutSettings(true)));
            toolBar.Items.Add(CreateButton("Load layout", panel, LoadLayout));
            toolBar.Items.Add(CreateButton("Print", panel, Print));
            toolBar.Items.Add(new Label { Content = "Zoom" });
            toolBar.Items.Add(zoom);

            var content = new DockPanel();
            DockPanel.SetDock(toolBar, Dock.Top);
            content.Children.Add(toolBar);
            content.Children.Add(panel);

            var window = new Window
            {
                Title = "BelneLia.TorroRex.GridControls example",
                Width = 900,
                Height = 500,
                Content = content
            };

            new Application().Run(window);
        }

        /// <summary>
        /// Creates a button that acts on the panel's active grid, when there is one.
        /// </summary>
        private static Button CreateButton(string text, GridControlPanel panel, Action<GridControl> action)
        {
            var button = new Button { Content = text };
            button.Click += (sender, e) =>
            {
                if (panel.ActiveGridControl != null)
                {
                    action(panel.ActiveGridControl);
                }
            };
            return button;
        }

        /// <summary>
        /// Loads the layout last saved from the grid, if any. The library refuses a layout that
        /// does not fit the grid with a LayoutSerializationException, whose message is shown.
        /// </summary>
        private static void LoadLayout(GridControl grid)
        {
            string layout;
            if (!_savedLayouts.TryGetValue(grid, out layout))
            {
                return;
            }

            try
            {
                grid.LoadLayoutSettings(layout);
            }
            catch (LayoutSerializationException ex)
            {
                MessageBox.Show(ex.Message, "Load layout");
            }
        }

        /// <summary>
        /// Prints the grid's print pages as one document.
        /// </summary>
        private static void Print(GridControl grid)
        {
            var dialog = new PrintDialog();
            if (dialog.ShowDialog() != true)
            {
                return;
            }

            var pageSize = new Size(dialog.PrintableAreaWidth, dialog.PrintableAreaHeight);
            var document = new FixedDocument();
            foreach (FrameworkElement page in grid.GenerateGenericPrintPages(pageSize, frozenRows: 1, frozenColumns: 1, title: grid.Title, additionalFooter: DateTime.Now.ToString()))
            {
                var fixedPage = new FixedPage { Width = pageSize.Width, Height = pageSize.Height };
                fixedPage.Children.Add(page);
                var pageContent = new PageContent();
                ((IAddChild)pageContent).AddChild(fixedPage);
                document.Pages.Add(pageContent);
            }

            dialog.PrintDocument(document.DocumentPaginator, grid.Title);
        }
    }
}
