/*
 * Hosts a set of GridControl children in a tabbed control and manages them through four routed
 * commands: add, clone, rename and remove. Children declared in XAML or added in code go into the
 * GridControls collection, whose change handler binds each new child's zoom factor to the panel's
 * own. Each command's CanExecute handler raises a cancelable CommandExecuting event. Each Executed
 * handler asks the resolved name provider for a title, changes the collection or the active grid,
 * and then raises a bubbling routed event describing what happened. The active grid is a
 * dependency property whose change callback raises ActiveGridControlChanged, and template wiring
 * is handed to a TabControlHelper created in the constructor.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Collections.Specialized;
using System.Windows.Markup;
using System.ComponentModel;

using BelneLia.TorroRex.GridControls.EventArgs;
using BelneLia.TorroRex.GridControls.Panel;

using BelneLia.TorroRex.GridControls.Internal;
using BelneLia.TorroRex.GridControls;

namespace BelneLia.TorroRex.GridControls
{
    /// <summary>
    /// Represents a control use to display the GridControlPanel components.
    /// </summary>
    [ContentProperty("GridControls")]
      public class GridControlPanel : Control
    {
        /// <summary>
        /// Identifies the <see cref="ActiveGridControl"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ActiveGridControlProperty;

        /// <summary>
        /// Identifies the <see cref="HeaderContextMenu"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty HeaderContextMenuProperty;

        /// <summary>
        /// Identifies the <see cref="ZoomFactor"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ZoomFactorProperty;

        /// <summary>
        /// Identifies the <see cref="PostTabItemText"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty PostTabItemTextProperty;

        /// <summary>
        /// Command from tha tab item header context menu.
        /// </summary>
        public static readonly RoutedUICommand
            AddNewGridCommand,
            CloneCurrentGridCommand,
            RenameCurrentGridCommand,
            RemoveCurrentGridCommand;
        /// <summary>
        /// Identifies the <see cref="ActiveGridControlChanged"/> routed event.
        /// </summary>
        public static readonly RoutedEvent ActiveGridControlChangedEvent;

        /// <summary>
        /// Identifies the <see cref="GridControlAddedManually"/> routed event.
        /// </summary>
        public static readonly RoutedEvent GridControlAddedManuallyEvent;

        /// <summary>
        /// Identifies the <see cref="GridControlCloned"/> routed event.
        /// </summary>
        public static readonly RoutedEvent GridControlClonedEvent;

        /// <summary>
        /// Identifies the <see cref="GridControlRenamed"/> routed event.
        /// </summary>
        public static readonly RoutedEvent GridControlRenamedEvent;

        /// <summary>
        /// Identifies the <see cref="GridControlRemovingManually"/> routed event.
        /// </summary>
        public static readonly RoutedEvent GridControlRemovingManuallyEvent;

        /// <summary>
        /// Identifies the <see cref="GridControlRemovedManually"/> routed event.
        /// </summary>
        public static readonly RoutedEvent GridControlRemovedManuallyEvent;

        /// <summary>
        /// Identifies the <see cref="CommandExecuting"/> routed event.
        /// </summary>
        public static readonly RoutedEvent CommandExecutingEvent;

        /// <summary>
        /// Runs once per type before any instance exists. It registers the dependency properties,
        /// the four commands and the routed events, then overrides metadata and attaches class-wide
        /// command bindings. The bindings at the end read the command fields, so those fields must
        /// already be assigned above them.
        /// </summary>
        static GridControlPanel()
        {
            // Every change to ActiveGridControl goes through OnActiveGridControlPropertyChanged,
            // whether it comes from the setter, a binding or a style, and that callback turns it
            // into the ActiveGridControlChanged routed event. No default is given, so the value
            // starts as null and the Clone, Rename and Remove CanExecute checks report false until
            // a grid is made active.
            ActiveGridControlProperty = 
                DependencyProperty.Register(
                        "ActiveGridControl",
                        typeof(GridControl),
                        typeof(GridControlPanel),
                        new FrameworkPropertyMetadata(
                            new PropertyChangedCallback(OnActiveGridControlPropertyChanged)
                            )
                );

            // No metadata or change callback is given, so the default is null and setting it has
            // no side effect inside this class.
            HeaderContextMenuProperty =
                DependencyProperty.Register(
                        "HeaderContextMenu",
                        typeof(ContextMenu),
                        typeof(GridControlPanel)
                );

            // Defaults to 1.0. Every grid added to GridControls gets a one-way binding to this
            // property, so changing it here rescales all children. Setting a child's zoom factor
            // directly would replace that child's binding with a local value.
            ZoomFactorProperty =
                DependencyProperty.Register(
                        "ZoomFactor",
                        typeof(double),
                        typeof(GridControlPanel),
                        new FrameworkPropertyMetadata(1D)
                );

            // A plain string property with a null default; like HeaderContextMenu, it has no
            // change callback here.
            PostTabItemTextProperty =
                DependencyProperty.Register(
                        "PostTabItemText",
                        typeof(String),
                        typeof(GridControlPanel)
                    );

            // The first argument is the display text that menu items show, the second is the
            // command's name, and the owner type ties all four commands to this class.
            AddNewGridCommand = new RoutedUICommand(
                "Add",
                "AddNewGrid",
                typeof(GridControlPanel) );

            CloneCurrentGridCommand = new RoutedUICommand(
                "Clone",
                "CloneCurrentGrid",
                typeof(GridControlPanel) );

            RenameCurrentGridCommand = new RoutedUICommand(
                "Rename",
                "RenameCurrentGrid",
                typeof(GridControlPanel) );

            RemoveCurrentGridCommand = new RoutedUICommand(
                "Remove",
                "RemoveCurrentGrid",
                typeof(GridControlPanel) );

            // All seven routed events use the Bubble strategy, so a handler on any ancestor
            // element can observe panel changes without holding a reference to the panel.
            ActiveGridControlChangedEvent = EventManager.RegisterRoutedEvent(
                "ActiveGridControlChanged",
                RoutingStrategy.Bubble,
                typeof(RoutedPropertyChangedEventHandler<GridControl>),
                typeof(GridControlPanel));

            GridControlAddedManuallyEvent = EventManager.RegisterRoutedEvent(
                "GridControlAddedManually",
                RoutingStrategy.Bubble,
                typeof(EventHandler<GridControlEventArgs>),
                typeof(GridControlPanel));

            GridControlClonedEvent = EventManager.RegisterRoutedEvent(
                "GridControlCloned",
                RoutingStrategy.Bubble,
                typeof(EventHandler<GridControlClonedEventArgs>),
                typeof(GridControlPanel));

            GridControlRenamedEvent = EventManager.RegisterRoutedEvent(
                "GridControlRenamed",
                RoutingStrategy.Bubble,
                typeof(EventHandler<GridControlRenamedEventArgs>),
                typeof(GridControlPanel));

            GridControlRemovingManuallyEvent = EventManager.RegisterRoutedEvent(
                "GridControlRemovingManually",
                RoutingStrategy.Bubble,
                typeof(EventHandler<GridControlRemovingEventArgs>),
                typeof(GridControlPanel));

            GridControlRemovedManuallyEvent = EventManager.RegisterRoutedEvent(
                "GridControlRemovedManually",
                RoutingStrategy.Bubble,
                typeof(EventHandler<GridControlEventArgs>),
                typeof(GridControlPanel));

            CommandExecutingEvent = EventManager.RegisterRoutedEvent(
                "CommandExecuting",
                RoutingStrategy.Bubble,
                typeof(EventHandler<CommandExecutingEventArgs>),
                typeof(GridControlPanel) );

            // Makes WPF look up this control's default style, and with it the template, under the
            // GridControlPanel type key instead of using the base Control style.
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(GridControlPanel),
                new FrameworkPropertyMetadata(typeof(GridControlPanel)) );

            // Keeps keyboard Tab navigation from stopping on the panel itself; only focusable
            // elements inside it take part in the Tab order.
            IsTabStopProperty.OverrideMetadata(
                typeof(GridControlPanel),
                new FrameworkPropertyMetadata(false)
                );

            // Class command bindings apply to every GridControlPanel instance. Because the
            // handlers are static, each one recovers the panel from sender, which is the instance
            // where the binding was found while the command routed up from its target.
            CommandManager.RegisterClassCommandBinding(
                typeof(GridControlPanel),
                new CommandBinding(
                    AddNewGridCommand,
                    new ExecutedRoutedEventHandler(AddNewGridCommand_Executed),
                    new CanExecuteRoutedEventHandler(AddNewGridCommand_CanExecute) )
                );

            CommandManager.RegisterClassCommandBinding(
                typeof(GridControlPanel),
                new CommandBinding(
                    CloneCurrentGridCommand,
                    new ExecutedRoutedEventHandler(CloneCurrentGridCommand_Executed),
                    new CanExecuteRoutedEventHandler(CloneCurrentGridCommand_CanExecute) )
                );

            CommandManager.RegisterClassCommandBinding(
                typeof(GridControlPanel),
                new CommandBinding(
                    RenameCurrentGridCommand,
                    new ExecutedRoutedEventHandler(RenameCurrentGridCommand_Executed),
                    new CanExecuteRoutedEventHandler(RenameCurrentGridCommand_CanExecute) )
                );

            CommandManager.RegisterClassCommandBinding(
                typeof(GridControlPanel),
                new CommandBinding(
                    RemoveCurrentGridCommand,
                    new ExecutedRoutedEventHandler(RemoveCurrentGridCommand_Executed),
                    new CanExecuteRoutedEventHandler(RemoveCurrentGridCommand_CanExecute) )
                );
        }

        /// <summary>
        /// The collection is created here and its setter is private, so the CollectionChanged
        /// subscription made below stays attached to the only instance the property is given in
        /// this class.
        /// </summary>
        public GridControlPanel()
        {
            _tabHelper = new TabControlHelper(this);
            this.GridControls = new ObservableCollection<GridControl>();
            // The subscription is made before any XAML content is added, so children declared
            // inside the panel in markup also receive the zoom binding.
            this.GridControls.CollectionChanged +=
                new NotifyCollectionChangedEventHandler(GridControls_CollectionChanged);
        }

        #region Properties

        /// <summary>
        /// Gets the grid controls.
        /// </summary>
        /// <value>The grid controls.</value>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public ObservableCollection<GridControl> GridControls
        {
            // XAML content of the panel lands in this collection because of the ContentProperty
            // attribute. DesignerSerializationVisibility.Content tells serializers to write the
            // items rather than the collection reference.
            get;
            private set;
        }

        /// <summary>
        /// Gets or sets the name provider.
        /// </summary>
        /// <remarks>
        /// If the value is null, the control will use the default name provider.
        /// </remarks>
        /// <value>The name provider.</value>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public INameProvider NameProvider
        {
            // An auto-property with no change notification; this class only reads it through
            // ResolvedNameProvider, which falls back to a default when it is null.
            get;
            set;
        }

        /// <summary>
        /// Retrieves the resolved name provider instance.
        /// If the <see cref="NameProvider"/> is not spedified, the default one would be returned.
        /// </summary>
        /// <value>The resolved name provider.</value>
        public INameProvider ResolvedNameProvider
        {
            get
            {
                // A non-null NameProvider always wins. When it is null, the default provider is
                // created once with this panel and cached, so later lookups reuse that same
                // instance, including after NameProvider is set and then cleared again.
                if (NameProvider == null)
                {
                    if (_defaultNameProvider == null)
                    {
                        _defaultNameProvider = new DefaultNameProvider(this);
                    }

                    return _defaultNameProvider;
                }

                return NameProvider;
            }
        }

        /// <summary>
        /// Gets or sets the child grid control generator.
        /// </summary>
        /// <remarks>
        /// If the value is null, the <see cref="GridControl"/> class will be used.
        /// </remarks>
        /// <value>The child grid control generator.</value>
        public Func<GridControl> ChildGridControlGenerator
        {
            // Invoked once per new grid by CreateChildGridControl. The returned grid's Title is
            // overwritten there, so the factory need not set one.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the active grid control.
        /// </summary>
        /// <value>The active grid control.</value>
        public GridControl ActiveGridControl
        {
            get
            {
                return (GridControl)this.GetValue(ActiveGridControlProperty);
            }
            set
            {
                this.SetValue(ActiveGridControlProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the context menu displayed when the use right clicked
        /// on the header area of the tab items.
        /// </summary>
        /// <value>The header context menu.</value>
        public ContextMenu HeaderContextMenu
        {
            get
            {
                return (ContextMenu)GetValue(HeaderContextMenuProperty);
            }
            set
            {
                SetValue(HeaderContextMenuProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets the actual zoom factor.
        /// </summary>
        /// <value>The actual zoom factor.</value>
        public double ZoomFactor
        {
            get
            {
                // The unboxing cast never meets null, because the metadata supplies a double
                // default of 1.0 and registration as typeof(double) makes SetValue reject values
                // of other types.
                return (double)GetValue(ZoomFactorProperty);
            }
            set
            {
                SetValue(ZoomFactorProperty, value);
            }
        }

        /// <summary>
        /// Gets or sets a string that will be displayed the post item.
        /// </summary>
        /// <value>The post tab item text.</value>
        public string PostTabItemText
        {
            get
            {
                return (string)GetValue(PostTabItemTextProperty);
            }
            set
            {
                SetValue(PostTabItemTextProperty, value);
            }
        }

        #endregion // Properties

        #region Events

        /// <summary>
        /// Occurs when the active grid was changed.
        /// </summary>
        public event RoutedPropertyChangedEventHandler<GridControl> ActiveGridControlChanged
        {
            add
            {
                // The CLR event is only a wrapper: handlers are stored by the routed event system
                // on this element, so subscribing here equals calling AddHandler with
                // ActiveGridControlChangedEvent.
                this.AddHandler(ActiveGridControlChangedEvent, value);
            }
            remove
            {
                this.RemoveHandler(ActiveGridControlChangedEvent, value);
            }
        }

        /// <summary>
        /// Occurs when a grid is added by use.
        /// </summary>
        public event EventHandler<GridControlEventArgs> GridControlAddedManually
        {
            add
            {
                this.AddHandler(GridControlAddedManuallyEvent, value);
            }
            remove
            {
                this.RemoveHandler(GridControlAddedManuallyEvent, value);
            }
        }

        /// <summary>
        /// Occurs when a grid is cloned.
        /// </summary>
        public event EventHandler<GridControlClonedEventArgs> GridControlCloned
        {
            add
            {
                this.AddHandler(GridControlClonedEvent, value);
            }
            remove
            {
                this.RemoveHandler(GridControlClonedEvent, value);
            }
        }

        /// <summary>
        /// Occurs when a grid is renamed.
        /// </summary>
        public event EventHandler<GridControlRenamedEventArgs> GridControlRenamed
        {
            add
            {
                this.AddHandler(GridControlRenamedEvent, value);
            }
            remove
            {
                this.RemoveHandler(GridControlRenamedEvent, value);
            }
        }

        /// <summary>
        /// Occurs when a grid is removing manually.
        /// </summary>
        public event EventHandler<GridControlRemovingEventArgs> GridControlRemovingManually
        {
            add
            {
                this.AddHandler(GridControlRemovingManuallyEvent, value);
            }
            remove
            {
                this.RemoveHandler(GridControlRemovingManuallyEvent, value);
            }
        }

        /// <summary>
        /// Occurs when a grid is removed manually.
        /// </summary>
        public event EventHandler<GridControlEventArgs> GridControlRemovedManually
        {
            add
            {
                this.AddHandler(GridControlRemovedManuallyEvent, value);
            }
            remove
            {
                this.RemoveHandler(GridControlRemovedManuallyEvent, value);
            }
        }

        /// <summary>
        /// Occurs when [command executing].
        /// </summary>
        public event EventHandler<CommandExecutingEventArgs> CommandExecuting
        {
            add
            {
                this.AddHandler(CommandExecutingEvent, value);
            }
            remove
            {
                this.RemoveHandler(CommandExecutingEvent, value);
            }
        }

        #endregion // Events

        /// <summary>
        /// Raises the <see cref="ActiveGridControlChanged"/> routed event.
        /// </summary>
        protected virtual void OnActiveGridControlChanged(
            GridControl oldValue,
            GridControl newValue)
        {
            // Either value may be null. For example, oldValue is null when the first grid becomes
            // active, and newValue is null when the active grid is cleared.
            RoutedPropertyChangedEventArgs<GridControl> args =
                new RoutedPropertyChangedEventArgs<GridControl>(
                    oldValue,
                    newValue,
                    ActiveGridControlChangedEvent);

            // Source is the panel, so bubbling handlers higher in the tree can tell which panel's
            // active grid changed.
            args.Source = this;
            RaiseEvent(args);
        }

        public override void OnApplyTemplate()
        {
            // The helper is initialized against the newly applied template before the base class
            // does its own processing.
            _tabHelper.InitializeOnTemplateApplied();
            base.OnApplyTemplate();
        }

        /// <summary>
        /// Called on command executing.
        /// </summary>
        protected virtual bool OnCommandExecuting(ICommand command)
        {
            // Returns true when no handler set Cancel. The Executed handlers never call this
            // again, so a cancellation only takes effect through the CanExecute result it
            // produces.
            if (command == null)
            {
                throw new ArgumentNullException("command");
            }

            CommandExecutingEventArgs e = new CommandExecutingEventArgs(
                command,
                GridControlPanel.CommandExecutingEvent,
                this);

            RaiseEvent(e);
            return !e.Cancel;
        }

        /// <summary>
        /// Called on grid added manually.
        /// </summary>
        protected virtual void OnGridControlAddedManually(GridControl GridControl)
        {
            if (GridControl == null)
            {
                throw new ArgumentNullException("GridControl");
            }

            // Raised only after the new grid is already in GridControls and set as active, so
            // handlers see its final state.
            BelneLia.TorroRex.GridControls.EventArgs.GridControlEventArgs args =
                new BelneLia.TorroRex.GridControls.EventArgs.GridControlEventArgs(
                    GridControl,
                    GridControlPanel.GridControlAddedManuallyEvent,
                    this);

            RaiseEvent(args);
        }

        /// <summary>
        /// Called on grid cloned.
        /// </summary>
        protected virtual void OnGridControlCloned(
            GridControl basedGridControl,
            GridControl clonedGridControl)
        {
            if (basedGridControl == null)
            {
                throw new ArgumentNullException("basedGridControl");
            }

            if (clonedGridControl == null)
            {
                throw new ArgumentNullException("clonedGridControl");
            }

            // The clone is already in the collection and active when this is raised, and nothing
            // reads the args afterwards, so handlers cannot undo the clone through them.
            GridControlClonedEventArgs args =
                new GridControlClonedEventArgs(
                    basedGridControl,
                    clonedGridControl,
                    GridControlPanel.GridControlClonedEvent,
                    this);

            RaiseEvent(args);
        }

        /// <summary>
        /// Called on grid renamed.
        /// </summary>
        protected virtual void OnGridControlRenamed(
            string oldTitle,
            string newTitle,
            GridControl GridControl)
        {
            // Both titles must be non-null; an empty string passes these checks.
            if (oldTitle == null)
            {
                throw new ArgumentNullException("oldTitle");
            }

            if (newTitle == null)
            {
                throw new ArgumentNullException("newTitle");
            }

            if (GridControl == null)
            {
                throw new ArgumentNullException("GridControl");
            }

            GridControlRenamedEventArgs args =
                new GridControlRenamedEventArgs(
                    oldTitle,
                    newTitle,
                    GridControl,
                    GridControlPanel.GridControlRenamedEvent,
                    this);

            // Traced example: the grid titled "Sheet1" arrives here already titled "Budget". If a
            // handler sets NewTitle to "Costs", the grid ends up titled "Costs". If any handler
            // sets Cancel, the grid returns to "Sheet1".
            RaiseEvent(args);

            // Handlers may replace NewTitle. The grid ends up with args.NewTitle unless a handler
            // cancels, in which case it gets its old title back.
            if (!args.Cancel)
            {
                GridControl.Title = args.NewTitle;
            }
            else
            {
                GridControl.Title = args.OldTitle;
            }
        }

        /// <summary>
        /// Called on grid removing manually.
        /// </summary>
        protected virtual bool OnGridControlRemoving(GridControl GridControl)
        {
            if (GridControl == null)
            {
                throw new ArgumentNullException("GridControl");
            }

            // Returns false when any handler set Cancel. RemoveCurrentGridCommand_Executed then
            // leaves the collection untouched and raises no removed event.
            GridControlRemovingEventArgs args =
                new GridControlRemovingEventArgs(
                    GridControl,
                    GridControlPanel.GridControlRemovingManuallyEvent,
                    this);

            RaiseEvent(args);

            return !args.Cancel;
        }

        /// <summary>
        /// Called on grid remvoed manually.
        /// </summary>
        protected virtual void OnGridControlRemovedManually(GridControl GridControl)
        {
            if (GridControl == null)
            {
                throw new ArgumentNullException("GridControl");
            }

            // Raised only after the grid has left GridControls, using the same args type as the
            // added event.
            GridControlEventArgs args =
                new GridControlEventArgs(
                    GridControl,
                    GridControlPanel.GridControlRemovedManuallyEvent,
                    this);

            RaiseEvent(args);
        }

        #region Helpers

        /// <summary>
        /// Created lazily by ResolvedNameProvider the first time a lookup happens with no
        /// NameProvider set, and kept for the panel's lifetime after that.
        /// </summary>
        private INameProvider _defaultNameProvider;

        private GridControl CreateChildGridControl(string title)
        {
            // A custom factory can return GridControl subclasses. Its result only gets Title
            // assigned here, so any other setup must come from the factory itself.
            if (ChildGridControlGenerator != null)
            {
                GridControl gridControl = ChildGridControlGenerator();
                gridControl.Title = title;
                return gridControl;
            }

            return new GridControl()
            {
                Title = title
            };
        }

        private static void OnActiveGridControlPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The callback is registered only on this type's property, so d is the panel whose
            // value changed. The old and new values are forwarded to the virtual
            // OnActiveGridControlChanged, which subclasses may override.
            GridControlPanel panel = d as GridControlPanel;
            panel.OnActiveGridControlChanged(
                (GridControl)e.OldValue,
                (GridControl)e.NewValue);
        }

        /// <summary>
        /// Created in the constructor with this panel and initialized in OnApplyTemplate. It is
        /// readonly, so the same helper handles every template the panel receives.
        /// </summary>
        private readonly TabControlHelper _tabHelper;

        #endregion // Helpers

        #region Command handling

        private void GridControls_CollectionChanged(
            object sender,
            NotifyCollectionChangedEventArgs e)
        {
            // NewItems is null for Remove and Reset notifications and is set for Add, Replace and
            // Move. Each new grid gets a one-way binding from the panel's ZoomFactor. For example,
            // a panel at 1.5 shows a just-added grid at 1.5 at once, and later panel changes
            // follow automatically.
            if (e.NewItems != null)
            {
                foreach (GridControl gridControl in e.NewItems)
                {
                    gridControl.SetBinding(
                        GridControl.ZoomFactorProperty,
                        new Binding()
                        {
                            Source = this,
                            Path = new PropertyPath(ZoomFactorProperty),
                            Mode = BindingMode.OneWay
                        }
                    );
                }
            }
        }

        private static void AddNewGridCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            GridControlPanel panel = sender as GridControlPanel;
            // A null or empty name from the provider abandons the add: nothing is created and no
            // event is raised.
            string name = panel.ResolvedNameProvider.GenerateNewNameForAdding();
            if (!String.IsNullOrEmpty(name))
            {
                // The order matters to observers. Add triggers GridControls_CollectionChanged,
                // which binds the zoom; setting ActiveGridControl then raises
                // ActiveGridControlChanged; only after both does GridControlAddedManually fire.
                GridControl gridControl = panel.CreateChildGridControl(name);
                panel.GridControls.Add(gridControl);
                panel.ActiveGridControl = gridControl;

                panel.OnGridControlAddedManually(gridControl);
            }
        }

        private static void AddNewGridCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            GridControlPanel panel = sender as GridControlPanel;
            // Adding does not use the active grid, so Add is enabled with no grid at all. Each
            // CanExecute query also raises CommandExecuting, so handlers can disable the command
            // by setting Cancel.
            e.CanExecute = panel.OnCommandExecuting(AddNewGridCommand);
        }

        private static void CloneCurrentGridCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            GridControlPanel panel = sender as GridControlPanel;
            GridControl basedGridControl = panel.ActiveGridControl;
            // The clone's name is derived from the active grid's title by the name provider. The
            // new grid is then built by CreateChildGridControl exactly like an added one, so the
            // title is the only thing this panel takes from the source grid.
            string name = panel.ResolvedNameProvider.GenereteNewNameForCloning(basedGridControl.Title);
            if (!String.IsNullOrEmpty(name))
            {
                GridControl clonedGridControl = panel.CreateChildGridControl(name);
                panel.GridControls.Add(clonedGridControl);
                panel.ActiveGridControl = clonedGridControl;

                // Handlers receive both the source grid and the new grid, after the new one is
                // already in the collection and active.
                panel.OnGridControlCloned(basedGridControl, clonedGridControl);
            }
        }

        private static void CloneCurrentGridCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            GridControlPanel panel = sender as GridControlPanel;
            // The && short-circuits, so when no grid is active Clone is disabled without raising
            // CommandExecuting at all.
            e.CanExecute = panel.ActiveGridControl != null
                && panel.OnCommandExecuting(CloneCurrentGridCommand);
        }

        private static void RenameCurrentGridCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            GridControlPanel panel = sender as GridControlPanel;
            GridControl gridControl = panel.ActiveGridControl;
            // The old title is captured first because Title is overwritten a few lines below, and
            // OnGridControlRenamed needs the old value to restore it on cancel.
            string oldtitle = gridControl.Title;
            string name = panel.ResolvedNameProvider.GenerateNewNameForRenaming(gridControl.Title);
            if (!String.IsNullOrEmpty(name))
            {
                // The new title is applied before handlers run, so during GridControlRenamed any
                // code reading GridControl.Title already sees the new name.
                gridControl.Title = name;
                panel.OnGridControlRenamed(oldtitle, name, gridControl);
            }
        }

        private static void RenameCurrentGridCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            GridControlPanel panel = sender as GridControlPanel;
            // Rename, like Clone and Remove, is enabled only while a grid is active, because its
            // Executed handler reads ActiveGridControl without a null check.
            e.CanExecute = panel.ActiveGridControl != null
                && panel.OnCommandExecuting(RenameCurrentGridCommand);
        }

        private static void RemoveCurrentGridCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            GridControlPanel panel = sender as GridControlPanel;
            GridControl gridControl = panel.ActiveGridControl;

            // GridControlRemovingManually runs first and can veto the removal. The grid is taken
            // out of GridControls, and the removed event raised, only when no handler cancelled.
            if (panel.OnGridControlRemoving(gridControl))
            {
                // Removing from the ObservableCollection raises CollectionChanged with NewItems
                // null, so GridControls_CollectionChanged does nothing for this grid.
                panel.GridControls.Remove(gridControl);
                panel.OnGridControlRemovedManually(gridControl);
            }
        }

        private static void RemoveCurrentGridCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            GridControlPanel panel = sender as GridControlPanel;
            // Uses the same gate as Clone and Rename: with no active grid the && stops early, so
            // Remove is disabled and no CommandExecuting event is raised for it.
            e.CanExecute = panel.ActiveGridControl != null
                && panel.OnCommandExecuting(RemoveCurrentGridCommand);
        }

        #endregion // Command handling
    }
}
