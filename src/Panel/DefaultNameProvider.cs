using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace BelneLia.TorroRex.GridControls.Panel
{
    /// <summary>
    /// The name provider a <see cref="GridControlPanel"/> uses while its
    /// <see cref="GridControlPanel.NameProvider"/> is null.
    /// </summary>
    internal class DefaultNameProvider : INameProvider
    {
        private readonly GridControlPanel _panel;

        public DefaultNameProvider(GridControlPanel panel)
        {
            if (null == panel)
            {
                throw new ArgumentNullException("panel");
            }

            _panel = panel;
        }

        /// <summary>
        /// Returns the first of "Grid 1", "Grid 2"... that no grid of the panel has as its title.
        /// </summary>
        public string GenerateNewNameForAdding()
        {
            for (int i = 1; ; i++)
            {
                string name = String.Format(CultureInfo.CurrentCulture, "Grid {0}", i);
                if (!this.IsNameUsed(name))
                {
                    return name;
                }
            }
        }

        /// <summary>
        /// Returns the first of "baseName (2)", "baseName (3)"... that no grid of the panel has as
        /// its title; for a grid without a title, a name as for adding.
        /// </summary>
        public string GenereteNewNameForCloning(string baseName)
        {
            if (String.IsNullOrEmpty(baseName))
            {
                return this.GenerateNewNameForAdding();
            }

            for (int i = 2; ; i++)
            {
                string name = String.Format(CultureInfo.CurrentCulture, "{0} ({1})", baseName, i);
                if (!this.IsNameUsed(name))
                {
                    return name;
                }
            }
        }

        /// <summary>
        /// Asks the user for the new name in a modal prompt owned by the panel's window, filled
        /// with the current name. Returns null, which cancels the renaming, when the user cancels
        /// or leaves the name empty.
        /// </summary>
        public string GenerateNewNameForRenaming(string nameToChange)
        {
            TextBox nameBox = new TextBox()
            {
                Text = nameToChange ?? String.Empty,
                MinWidth = 240,
                Margin = new Thickness(0, 4, 0, 12)
            };
            Button okButton = new Button()
            {
                Content = "OK",
                IsDefault = true,
                MinWidth = 75
            };
            Button cancelButton = new Button()
            {
                Content = "Cancel",
                IsCancel = true,
                MinWidth = 75,
                Margin = new Thickness(8, 0, 0, 0)
            };

            StackPanel buttons = new StackPanel()
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Right
            };
            buttons.Children.Add(okButton);
            buttons.Children.Add(cancelButton);

            StackPanel content = new StackPanel()
            {
                Margin = new Thickness(12)
            };
            content.Children.Add(new TextBlock() { Text = "Name:" });
            content.Children.Add(nameBox);
            content.Children.Add(buttons);

            Window owner = Window.GetWindow(_panel);
            Window prompt = new Window()
            {
                Title = "Rename",
                Content = content,
                Owner = owner,
                WindowStartupLocation = owner == null
                    ? WindowStartupLocation.CenterScreen
                    : WindowStartupLocation.CenterOwner,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false
            };

            // The Cancel button and Escape close the prompt by themselves (IsCancel).
            okButton.Click += (sender, e) => prompt.DialogResult = true;
            prompt.Loaded += (sender, e) =>
            {
                nameBox.Focus();
                nameBox.SelectAll();
            };

            if (prompt.ShowDialog() != true || String.IsNullOrWhiteSpace(nameBox.Text))
            {
                return null;
            }

            return nameBox.Text.Trim();
        }

        private bool IsNameUsed(string name)
        {
            foreach (GridControl gridControl in _panel.GridControls)
            {
                if (String.Equals(gridControl.Title, name, StringComparison.CurrentCultureIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
