/*
 * A DataGridCell that hosts one IDataCell, switching between a display template and an edit
 * template and drawing its own border, background and text in display mode. Edit mode is held in
 * the read-only IsInEditMode property. BeginEditModeIfPossible and EndEditModeIfPossible set it,
 * and its change callback swaps templates, opens or closes the popup, and saves or reports the
 * cell value. IsCurrent changes, keyboard focus and lost focus all lead into those same two
 * methods. Two lazily created helpers, CellPopupManager and ValueChangeReporter, keep per-cell
 * state across edit sessions.
 */
namespace BelneLia.TorroRex.GridControls
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Threading;
    using System.Windows.Automation.Peers;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Media;
    using System.Windows.Controls.Primitives;
    using Infragistics.Windows.Editors;

    /// <summary>
    /// 描述网格单元格控件。
    /// </summary>
    public class GridControlCell : DataGridCell
    {
        #region 常量静态成员
        /// <summary>
        /// 指定浮点型表达式掩码常量。
        /// </summary>
        public static readonly string DoubleMask = "{double:-16.8}";

        /// <summary>
        /// 指定获取聚焦目标控件名称常量。
        /// </summary>
        private const string PART_FocusSite = "PART_FocusSite";
        #endregion

        #region 依赖属性
        /// <summary>
        /// 表示单元格依赖属性。
        /// </summary>
        public static readonly DependencyProperty CellProperty
            = DependencyProperty.Register("Cell",
                                          typeof(IDataCell),
                                          typeof(GridControlCell),
                                          new FrameworkPropertyMetadata(OnCellPropertyChanged));

        /// <summary>
        /// 表示是否是编辑模式的依赖属性。
        /// </summary>
        private static readonly DependencyPropertyKey IsInEditModePropertyKey
            = DependencyProperty.RegisterReadOnly("IsInEditMode",
                                                  typeof(bool),
                                                  typeof(GridControlCell),
                                                  new FrameworkPropertyMetadata(OnIsInEditModePropertyChanged));
        
        /// <summary>
        /// 表示是否是编辑模式的依赖属性。
        /// </summary>
        public static readonly DependencyProperty IsInEditModeProperty = IsInEditModePropertyKey.DependencyProperty;

        /// <summary>
        /// 表示是否是当前单元格的依赖属性。
        /// </summary>
        private static readonly DependencyPropertyKey IsCurrentPropertyKey
            = DependencyProperty.RegisterReadOnly("IsCurrent",
                                                  typeof(bool),
                                                  typeof(GridControlCell),
                                                  new FrameworkPropertyMetadata(false,
                                                                                FrameworkPropertyMetadataOptions.AffectsRender,
                                                                                OnIsCurrentPropertyChanged));
        
        /// <summary>
        /// 表示是否是当前单元格的依赖属性。
        /// </summary>
        public static readonly DependencyProperty IsCurrentProperty = IsCurrentPropertyKey.DependencyProperty;

        /// <summary>
        /// 表示下拉菜单是否打开的依赖属性。
        /// </summary>
        public static readonly DependencyProperty IsDropDownOpenProperty
            = DependencyProperty.Register("IsDropDownOpen",
                                          typeof(bool),
                                          typeof(GridControlCell),
                                          new FrameworkPropertyMetadata(OnIsDropDownOpenPropertyChanged));
        #endregion

        #region 静态方法
        /// <summary>
        /// 根据当前操作系统设置，获取小数点符号。
        /// </summary>
        /// <returns>获取到的符号</returns>
        public static string GetSystemDecimalSymbol()
        {
            // Formats 0.1 with the current culture and strips the digits 0 and 1, leaving only the
            // separator; for example "0.1" gives "." and "0,1" gives ",".
            return (0.1).ToString().Replace("0", string.Empty).Replace("1", string.Empty);
        }
        #endregion

        #region 成员变量
        /// <summary>
        /// 弹出菜单管理对象。
        /// </summary>
        private CellPopupManager _popupManager;

        /// <summary>
        /// 用于判断当前值是否改变对象。
        /// </summary>
        private ValueChangeReporter _changeReporter;
        #endregion

        #region 构造函数
        /// <summary>
        /// 构造函数。
        /// </summary>
        static GridControlCell()
        {
            // Points the default style key at this type, so the theme style declared for
            // GridControlCell is used instead of the DataGridCell one.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(GridControlCell), new FrameworkPropertyMetadata(typeof(GridControlCell)));
        }
        #endregion

        #region 重写基类的方法
        /// <summary>
        /// 要将行为添加到
        /// System.Windows.Automation.Peers.UIElementAutomationPeer.GetAcceleratorKeyCore和System.Windows.Automation.Peers.UIElementAutomationPeer.GetAccessKeyCore方法的自动化System.Windows.Automation.Peers.AutomationPeer(AP)UI中
        /// 呈现，请重写ControlAutomationPeer.GetAccessKeyCore。
        /// </summary>
        /// <returns>UI 自动化的类特定System.Windows.Automation.Peers.AutomationPeer子类。</returns>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            // The shared UseCustomAutomationPeers switch chooses between this library's
            // GridControlCellAutomationPeer and the stock DataGridCell peer when a peer is
            // created.
            return !BelneLia.TorroRex.GridControls.AutomationPeers.AutomationPeerHelpers.UseCustomAutomationPeers ?
                base.OnCreateAutomationPeer() : new BelneLia.TorroRex.GridControls.AutomationPeers.GridControlCellAutomationPeer(this);
        }

        /// <summary>
        /// 排列数据网格单元
        /// </summary>
        /// <param name="finalSize">结束大小</param>
        /// <returns>size对象</returns>
        protected override Size ArrangeOverride(Size finalSize)
        {
            return base.ArrangeOverride(finalSize);
        }
        #endregion

        #region 属性
        /// <summary>
        /// 获取或设置单元格。
        /// </summary>
        public IDataCell Cell
        {
            get
            {
                return (IDataCell)this.GetValue(CellProperty);
            }

            set
            {
                this.SetValue(CellProperty, value);
            }
        }

        /// <summary>
        /// 获取当前单元格值，返回string类型。
        /// </summary>
        public string CellValue
        {
            get
            {
                // Returns null when no IDataCell is attached; otherwise returns the cell's own
                // string form of its value.
                if (this.Cell != null)
                {
                    return this.Cell.ValueAsString;
                }

                return null;
            }
        }

        /// <summary>
        /// 获取表示是否是编辑模式。
        /// </summary>
        public bool IsInEditMode
        {
            get
            {
                return (bool)this.GetValue(IsInEditModeProperty);
            }

            private set
            {
                // This read-only dependency property can only be changed through its key, so only
                // this class can switch edit mode.
                this.SetValue(IsInEditModePropertyKey, value);
            }
        }

        /// <summary>
        /// 获取或设置表示是否是当前单元格。
        /// </summary>
        public bool IsCurrent
        {
            get
            {
                return (bool)this.GetValue(IsCurrentProperty);
            }

            internal set
            {
                // Changing the flag runs OnIsCurrentChanged, which can end or begin edit mode.
                this.SetValue(IsCurrentPropertyKey, value);
            }
        }

        /// <summary>
        /// 获取或设置下拉菜单是否打开。
        /// </summary>
        public bool IsDropDownOpen
        {
            get
            {
                return (bool)this.GetValue(IsDropDownOpenProperty);
            }

            set
            {
                this.SetValue(IsDropDownOpenProperty, value);
            }
        }

        /// <summary>
        /// 获取单元格是否是编辑模式下的组合框。
        /// </summary>
        public bool IsEditModeCombo
        {
            get
            {
                // Returns false when no cell is attached; otherwise CellControlTemplates decides
                // whether the cell's edit UI is an editable combo box.
                return (this.Cell != null) && CellControlTemplates.IsEditableCombo(this.Cell);
            }
        }

        /// <summary>
        /// 获取一个值，该值指示当此单元格被聚焦时是否开启「编辑模式」
        /// </summary>
        public bool ShouldEnterEditModeWhenFocused
        {
            get
            {
                // An editable combo always enters edit mode on focus, whatever the cell's own flag
                // says. Other cells follow their IDataCell setting, and a control with no cell
                // attached never does.
                return this.IsEditModeCombo || ((this.Cell != null) && this.Cell.ShouldEnterEditModeWhenFocused);
            }
        }

        /// <summary>
        /// 获取当前单元格所属的列
        /// </summary>
        public GridControlColumn GridColumn
        {
            get
            {
                return this.Column as GridControlColumn;
            }
        }

        /// <summary>
        /// 获取弹出管理器对象。
        /// </summary>
        private CellPopupManager PopupManager
        {
            get
            {
                // Created on first use and kept for the life of this control; ClosePopupIfPossible
                // drops only the Popup, not the manager.
                if (this._popupManager == null)
                {
                    this._popupManager = new CellPopupManager(this);
                }

                return this._popupManager;
            }
        }

        /// <summary>
        /// 获取当前单元格值判断对象。
        /// </summary>
        private ValueChangeReporter ChangeReporter
        {
            get
            {
                if (this._changeReporter == null)
                {
                    // Created on first use; the same reporter keeps the saved value across an edit
                    // session, so it must not be replaced while editing.
                    this._changeReporter = new ValueChangeReporter(this);
                }

                return this._changeReporter;
            }
        }

        /// <summary>
        /// 获取是否有弹出菜单属性。
        /// </summary>
        public bool HasPopup
        {
            get
            {
                // Reading this creates the popup manager if needed. It is true only while the
                // manager holds a popup, from its opening until it is closed.
                return this.PopupManager.Popup != null;
            }
        }

        /// <summary>
        /// 获取立即改变报告是否应该被抑制属性。
        /// </summary>
        internal bool SupressImmediateChangeReport
        {
            get
            {
                // True means value changes are not reported as they happen. Instead,
                // ValueChangeReporter compares the value saved on entering edit mode with the
                // value on leaving it or on the drop-down closing. This applies while a popup
                // exists, or for an editable combo with an items source.
                if (this.HasPopup)
                {
                    return true;
                }
                else
                {
                    if ((this.Cell != null) && 
                        (this.Cell.ItemsSource != null) && 
                        this.Cell.IsComboEditable)
                    {
                        return true;
                    }
                }

                return false;
            }
        }
        #endregion

        #region 事件处理函数
        /// <summary>
        /// 单元格属性改变触发函数。
        /// </summary>
        /// <param name="d">依赖属性对象</param>
        /// <param name="e">依赖属性事件参数</param>
        private static void OnCellPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var gridCell = d as GridControlCell;
            // Each static callback forwards the old and new values to the matching virtual
            // instance method, so subclasses override those methods rather than the callbacks.
            gridCell.OnCellChanged((IDataCell)e.OldValue, (IDataCell)e.NewValue);
        }

        /// <summary>
        /// 编辑模式属性改变触发函数。
        /// </summary>
        /// <param name="d">依赖属性对象</param>
        /// <param name="e">依赖属性事件参数</param>
        private static void OnIsInEditModePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var gridCell = d as GridControlCell;
            gridCell.OnIsInEditModeChanged((bool)e.OldValue, (bool)e.NewValue);
        }

        /// <summary>
        /// 当前单元格属性改变触发函数。
        /// </summary>
        /// <param name="d">依赖属性对象</param>
        /// <param name="e">依赖属性事件参数</param>
        private static void OnIsCurrentPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var gridCell = d as GridControlCell;
            gridCell.OnIsCurrentChanged((bool)e.OldValue, (bool)e.NewValue);
        }

        /// <summary>
        /// 下拉菜单打开属性改变触发函数。
        /// </summary>
        /// <param name="d">依赖属性对象</param>
        /// <param name="e">依赖属性事件参数</param>
        private static void OnIsDropDownOpenPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var gridCell = d as GridControlCell;
            gridCell.OnIsDropDownOpenChanged((bool)e.OldValue, (bool)e.NewValue);
        }
        #endregion

        #region 成员函数
        /// <summary>
        /// 为当前单元格进入编辑模式。
        /// </summary>
        /// <param name="syncTemplateImmediately">是否立即触发</param>
        /// <returns>是否进入编辑模式</returns>
        public bool BeginEditModeIfPossible(bool syncTemplateImmediately)
        {
            // Entering requires an attached cell that allows editing and is not already editing.
            // In every other case nothing changes and false is returned, so a second call leaves
            // the first session intact.
            if ((this.Cell != null) && this.Cell.CanHaveEditMode && !this.IsInEditMode)
            {
                // Setting this runs OnIsInEditModeChanged at once. That swaps in the edit
                // template, opens the popup if one applies and saves the value, all before the
                // focus step below.
                this.IsInEditMode = true;

                // Focus and selection are moved here only when asked for and when the editor is
                // not an editable combo. Entering from keyboard focus passes false, because focus
                // is already in the cell.
                if (syncTemplateImmediately && !this.IsEditModeCombo)
                {
                    Action focusOperation = () =>
                    {
                        // PART_FocusSite is the named element of the edit template. A masked
                        // editor gets its text selected, and a TextBox gets focus and selection.
                        // For anything else, including a masked editor or a missing site, the
                        // first TextBox found below the cell is focused and selected.
                        var editTarget = this.GetTemplateChild(PART_FocusSite) as UIElement;
                        if (editTarget != null)
                        {
                            editTarget.Focus();
                        }

                        var maskedEditor = editTarget as XamMaskedEditor;
                        if (maskedEditor != null)
                        {
                            maskedEditor.SelectAll();
                        }

                        var textBox = editTarget as System.Windows.Controls.TextBox;

                        if (textBox != null)
                        {
                            textBox.Focus();
                            textBox.SelectAll();
                        }
                        else
                        {
                            var descendantTextBox = Infragistics.Windows.Utilities.GetDescendantFromType(this,
                                                                                                         typeof(System.Windows.Controls.TextBox),
                                                                                                         true) as System.Windows.Controls.TextBox;
                            if (descendantTextBox != null)
                            {
                                descendantTextBox.Focus();
                                descendantTextBox.SelectAll();
                            }
                        }
                    };

                    // Invoke blocks until the lambda has run. Queuing it at Render priority first
                    // lets already pending dispatcher work of higher priority, such as data
                    // binding, be processed.
                    this.Dispatcher.Invoke(focusOperation, DispatcherPriority.Render);
                }

                // True is returned once edit mode is entered, whether or not a focus target was
                // found.
                return true;
            }

            return false;
        }

        /// <summary>
        /// 为当前单元格结束编辑模式。
        /// </summary>
        /// <param name="commitChange">是否确认改变标志</param>
        public void EndEditModeIfPossible(bool commitChange)
        {
            // Same as the internal overload, with no callback to run before leaving.
            this.EndEditModeIfPossible(commitChange, null);
        }

        /// <summary>
        /// 为当前单元格结束编辑模式。
        /// </summary>
        /// <param name="commitChange">是否确认改变标志</param>
        /// <param name="editModeEnding">当单元格退出编辑模式行为类</param>
        internal void EndEditModeIfPossible(bool commitChange, Action editModeEnding)
        {
            if (this.IsInEditMode)
            {
                // Pending editor values are pushed to their bindings only when committing, and not
                // for editable combos. With commitChange false, the editors are torn down by the
                // template swap without this flush.
                if (commitChange && !this.IsEditModeCombo)
                {
                    // The masked editor's Value binding is always pushed. The TextBox below is
                    // pushed only when its binding holds an unwritten change.
                    var editTarget = this.GetTemplateChild(PART_FocusSite) as XamMaskedEditor;
                    if (editTarget != null)
                    {
                        editTarget.GetBindingExpression(ValueEditor.ValueProperty).UpdateSource();
                    }

                    // The text and number editors write their value when they lose the focus,
                    // which an editor that still holds it loses only after its template (and with
                    // it the binding) is gone: an edit not yet written is written here.
                    var textTarget = this.GetTemplateChild(PART_FocusSite) as TextBox;
                    if (textTarget != null && textTarget.GetBindingExpression(TextBox.TextProperty).IsDirty)
                    {
                        textTarget.GetBindingExpression(TextBox.TextProperty).UpdateSource();
                    }

                    var numberTarget = this.GetTemplateChild(PART_FocusSite) as NumberInputBox;
                    if (numberTarget != null && numberTarget.IsKeyboardFocusWithin)
                    {
                        // The number box is flushed only while focus is still inside it, the case
                        // in which its own focus-loss write would come after its template is gone.
                        numberTarget.UpdateTextProperty();
                    }
                }

                // The caller's callback runs after the flush but while the cell is still in edit
                // mode, so it still sees the edit template.
                if (editModeEnding != null)
                {
                    editModeEnding();
                }

                // Clearing the flag comes last: its change callback swaps back to the display
                // template, closes the popup and lets the value reporter compare and report the
                // change.
                this.IsInEditMode = false;
            }
        }

        /// <summary>
        /// 若可能的话，尝试将焦点再次设置为单元格.
        /// </summary>
        /// <remarks>单元格的演示模式和编辑模式都会受到控制模板的影响。因此，在模板发生变化时，我们需要根据聚焦规则调整焦点。</remarks>
        public void TryFocusInternalEditor()
        {
            // Outside edit mode the display template is shown and there is nothing to focus.
            if (!this.IsInEditMode)
            {
                return;
            }

            var editTarget = this.GetTemplateChild(PART_FocusSite) as UIElement;
            if (editTarget == null)
            {
                return;
            }

            // A focusable site takes focus directly. If the site is a ContentPresenter instead,
            // its first visual child is focused when that child accepts focus. In every other case
            // focus stays where it is.
            if (editTarget.Focusable)
            {
                editTarget.Focus();
                return;
            }

            var editContentPresenter = editTarget as ContentPresenter;
            if (editContentPresenter != null)
            {
                if (VisualTreeHelper.GetChildrenCount(editContentPresenter) > 0)
                {
                    var editContent = VisualTreeHelper.GetChild(editContentPresenter, 0) as UIElement;
                    if (editContent.Focusable)
                    {
                        editContent.Focus();
                    }
                }
            }
        }
        #endregion

        #region 相关事件处理器
        /// <summary>
        /// 重写OnTemplateChanged方法。
        /// </summary>
        /// <param name="oldTemplate">oldTemplate</param>
        /// <param name="newTemplate">newTemplate</param>
        protected override void OnTemplateChanged(ControlTemplate oldTemplate, ControlTemplate newTemplate)
        {
            // A repaint is requested because OnRender draws background and text itself, and what
            // it draws depends on the current template and mode.
            this.InvalidateVisual();
            base.OnTemplateChanged(oldTemplate, newTemplate);
        }

        /// <summary>
        /// 重写MeasureOverride方法。
        /// </summary>
        /// <param name="constraint">约束</param>
        /// <returns>size对象</returns>
        protected override Size MeasureOverride(Size constraint)
        {
            var baseMeasure = base.MeasureOverride(constraint);

            // The height grows to fit the text only in display mode and only when the owning grid
            // allows multi-line cells; the width is never changed. Example: a base measure of 80 x
            // 20 with text needing 48 gives 80 x 48, while text needing 12 keeps 80 x 20.
            if (!this.IsInEditMode &&
                (this.GridColumn != null) && 
                (this.GridColumn.GridControlOwner != null) &&
                this.GridColumn.GridControlOwner.IsMultilineAllowedInCell)
            {
                var desiredHeight = BelneLia.TorroRex.GridControls.Internal.GridControlCellHelper.GetDesiredHeightToRenderText(this);
                return new Size(baseMeasure.Width, Math.Max(baseMeasure.Height, desiredHeight));
            }
            else
            {
                return baseMeasure;
            }
        }

        /// <summary>
        /// 当单元格绘制时会被调用。
        /// </summary>
        /// <param name="drawingContext">用于绘制的drawingContext</param>
        protected override void OnRender(DrawingContext drawingContext)
        {
            // Border and background are drawn before the base content so they sit beneath it.
            BelneLia.TorroRex.GridControls.Internal.GridControlCellHelper.RenderBorderAndBackground(this, drawingContext);

            base.OnRender(drawingContext);

            // In edit mode only the border layer is drawn here; the edit template supplies the
            // rest.
            if (!this.IsInEditMode)
            {
                BelneLia.TorroRex.GridControls.Internal.GridControlCellHelper.RenderCellBackground(this, drawingContext);
                
                // Text is drawn here only when the cell has no NormalTemplate of its own. A
                // checkbox cell gets no text and a combo box always gets text. Other cells get
                // text unless their value type is DataRow.BooleanType. Example: a boolean shown as
                // a combo draws its text, while a plain boolean draws none.
                if ((this.Cell != null) && 
                    (this.Cell.NormalTemplate == null))
                {
                    if (this.Cell.UIType == CellUIType.CheckBox)
                    {
                        return;
                    }

                    if (this.Cell.UIType == CellUIType.ComboBox || 
                        this.Cell.ValueType != DataRow.BooleanType)
                    {
                        BelneLia.TorroRex.GridControls.Internal.GridControlCellHelper.RenderText(this, drawingContext);
                    }
                }
            }
        }

        /// <summary>
        /// 在不修改字符串格式化内容的情况下，当单元格值属性发生更改时被触发。
        /// </summary>
        protected internal virtual void OnCellValueAsStringChanged()
        {
            // The value text is painted in OnRender rather than bound, so a value change needs a
            // repaint to show.
            this.InvalidateVisual();
        }

        /// <summary>
        /// 当单元格属性发生变化时触发。
        /// </summary>
        /// <param name="oldValue">旧值</param>
        /// <param name="newValue">新值</param>
        protected virtual void OnCellChanged(IDataCell oldValue, IDataCell newValue)
        {
            // The old IDataCell's back-reference is cleared only while it still points at this
            // control, so a link already taken by another GridControlCell is left alone.
            if ((oldValue != null) && (oldValue.HostControl == this))
            {
                ((IDataCellInternal)oldValue).HostControl = null;
            }

            if (newValue != null)
            {
                ((IDataCellInternal)newValue).HostControl = this;
            }

            // IsCurrent is copied from the new cell, and becomes false with no cell attached. If
            // that changes the flag, OnIsCurrentChanged may begin or end edit mode before the
            // templates are updated below.
            this.IsCurrent = (newValue != null) && newValue.IsCurrent;

            // Templates are chosen for the new cell and a repaint is requested, since OnRender
            // reads the cell directly.
            CellControlTemplates.UpdateTemplates(this);
            this.InvalidateVisual();
        }

        /// <summary>
        /// 当「编辑模式」发生变化时触发。
        /// </summary>
        /// <param name="oldValue">旧值</param>
        /// <param name="newValue">新值</param>
        protected virtual void OnIsInEditModeChanged(bool oldValue, bool newValue)
        {
            // Templates are swapped first, so the popup and value handling below act on the new
            // mode's visuals.
            CellControlTemplates.UpdateTemplates(this);

            if (newValue)
            {
                // Entering opens the popup (IsInEditMode is already true, which the manager
                // requires) and saves the value for later comparison. Leaving closes the popup and
                // reports any change against that saved value.
                this.PopupManager.OpenPopupIfPossible();
                this.ChangeReporter.OnEnteringEditMode();
            }
            else
            {
                this.PopupManager.ClosePopupIfPossible();
                this.ChangeReporter.OnLeavingEditMode();
            }

            // The grid owner is told about the mode change only when the cell has a column with a
            // target grid column.
            if ((this.Cell != null) &&
                (this.Cell.Column != null) &&
                (this.Cell.Column.TargetGridColumn != null))
            {
                this.GridColumn.GridControlOwner.OnCellControlEditModeChanged(this);
            }
        }

        /// <summary>
        /// 当「IsCurrent」属性发生变化时触发。
        /// </summary>
        /// <param name="oldValue">旧值</param>
        /// <param name="newValue">新值</param>
        protected virtual void OnIsCurrentChanged(bool oldValue, bool newValue)
        {
            // A cell that stops being current while editing commits and leaves edit mode. Cells
            // that edit on focus then follow IsCurrent: becoming current begins edit mode without
            // the focus step, and losing it ends edit mode without commit. That second end does
            // nothing after the commit just made.
            if (!this.IsCurrent && this.IsInEditMode)
            {
                this.EndEditModeIfPossible(true);
            }

            this.TryUpdateEditModeIfPossible();
        }

        /// <summary>
        /// 当「下拉菜单打开」属性发生变化时触发。
        /// </summary>
        /// <param name="oldValue">旧值</param>
        /// <param name="newValue">新值</param>
        protected virtual void OnIsDropDownOpenChanged(bool oldValue, bool newValue)
        {
            // Opening the drop-down loads a combo cell's items on demand. Closing it, when reports
            // are deferred, reports any change at once instead of waiting for editing to end.
            if (newValue)
            {
                this.TryLoadItemsSourceIfAny();
            }
            else
            {
                if (this.SupressImmediateChangeReport)
                {
                    this.ChangeReporter.TryReportValueChanged();
                }
            }
        }

        /// <summary>
        /// 当单元格失去焦点触发事件。
        /// </summary>
        /// <param name="e">路由事件参数</param>
        protected override void OnLostFocus(RoutedEventArgs e)
        {
            // Edit mode ends, committing, only when keyboard focus has left the cell and
            // everything inside it. Moving focus between elements of the edit template therefore
            // keeps the cell editing.
            if (!this.IsKeyboardFocusWithin && this.IsInEditMode)
            {
                this.EndEditModeIfPossible(true);
            }

            base.OnLostFocus(e);
        }

        /// <summary>
        /// 当聚焦属性发生变化时触发。
        /// </summary>
        /// <param name="e">键盘聚焦改变事件参数</param>
        protected override void OnGotKeyboardFocus(System.Windows.Input.KeyboardFocusChangedEventArgs e)
        {
            // Only the current cell enters edit mode on focus; false skips the dispatcher focus
            // step, since focus is already arriving here.
            if (this.IsCurrent && !this.IsInEditMode && this.ShouldEnterEditModeWhenFocused)
            {
                this.BeginEditModeIfPossible(false);
            }

            base.OnGotKeyboardFocus(e);
        }

        /// <summary>
        /// 当弹出菜单打开时触发。
        /// </summary>
        /// <returns>单元格弹出菜单事件参数</returns>
        protected virtual EventArgs.GridControlCellPopupEventArgs OnPopupOpening()
        {
            // The CellPopupOpening event is raised on the owning grid so a handler can supply
            // popup content. If none is supplied, the popup manager fills in a units combo when
            // the cell qualifies. The caller checks e.Content to decide whether anything is shown.
            var e = new EventArgs.GridControlCellPopupEventArgs(this, GridControl.CellPopupOpeningEvent, this.GridColumn.GridControlOwner);
            this.GridColumn.GridControlOwner.OnCellPopupOpening(e);

            if (e.Content == null)
            {
                this.PopupManager.Initialize(e);
            }

            return e;
        }

        /// <summary>
        /// 当鼠标进入触发时触发。
        /// </summary>
        /// <param name="e">鼠标事件参数</param>
        protected override void OnMouseEnter(System.Windows.Input.MouseEventArgs e)
        {
            if (this.PopupManager.Popup != null)
            {
                // The popup stays open while the mouse is over the cell. On leaving, StaysOpen
                // becomes false, so the popup closes at the next click outside it.
                this.PopupManager.Popup.StaysOpen = true;
            }

            base.OnMouseEnter(e);
        }

        /// <summary>
        /// 当鼠标离开触发时触发。
        /// </summary>
        /// <param name="e">鼠标事件参数</param>
        protected override void OnMouseLeave(System.Windows.Input.MouseEventArgs e)
        {
            if (this.PopupManager.Popup != null)
            {
                this.PopupManager.Popup.StaysOpen = false;
            }

            base.OnMouseLeave(e);
        }

        /// <summary>
        /// 当鼠标移动时触发。
        /// </summary>
        /// <param name="e">鼠标事件参数</param>
        protected override void OnMouseMove(System.Windows.Input.MouseEventArgs e)
        {
            // Each mouse move tries to open the popup again. Outside edit mode this returns at
            // once; in edit mode it raises the opening event again, so a popup closed by an
            // outside click returns when the mouse moves over the cell.
            this.PopupManager.OpenPopupIfPossible();
            base.OnMouseMove(e);
        }

        /// <summary>
        /// 若有必要，则加载数据集。
        /// </summary>
        private void TryLoadItemsSourceIfAny()
        {
            // Only combo box cells load items, and EnsureItemsSource is called on every drop-down
            // opening.
            if (this.Cell != null && this.Cell.UIType == CellUIType.ComboBox)
            {
                this.Cell.EnsureItemsSource();
            }
        }

        /// <summary>
        /// 若有必要，则更新编辑模式块。
        /// </summary>
        private void TryUpdateEditModeIfPossible()
        {
            // Cells that do not edit on focus are left alone here.
            if (this.ShouldEnterEditModeWhenFocused)
            {
                if (this.IsCurrent)
                {
                    this.BeginEditModeIfPossible(false);
                }
                else
                {
                    this.EndEditModeIfPossible(false);
                }
            }
        }
        #endregion

        #region 子类
        /// <summary>
        /// 描述弹出菜单管理子类。
        /// </summary>
        private class CellPopupManager
        {
            #region 构造函数
            /// <summary>
            /// 构造函数。
            /// </summary>
            /// <param name="cell">指定的网格单元格对象</param>
            public CellPopupManager(GridControlCell cell)
            {
                if (cell == null)
                {
                    throw new ArgumentNullException("cell");
                }

                this.OwnerCell = cell;
            }
            #endregion

            #region 属性
            /// <summary>
            /// 获取或设置网格单元格对象。
            /// </summary>
            private GridControlCell OwnerCell { get; set; }

            /// <summary>
            /// 获取弹出菜单对象。
            /// </summary>
            public Popup Popup { get; private set; }
            #endregion

            #region 成员函数
            /// <summary>
            /// 打开弹出菜单。
            /// </summary>
            public void OpenPopupIfPossible()
            {
                // A popup is shown only for a cell in edit mode, and only when the opening event
                // yields content.
                if (!this.OwnerCell.IsInEditMode)
                {
                    return;
                }

                var e = this.OwnerCell.OnPopupOpening();
                if (e.Content == null)
                {
                    return;
                }

                // The Popup is built once and reused by later calls, so content from later opening
                // events is ignored while this popup is held. It has a white background, sits to
                // the right of the cell and is watched for Closed so it can be dropped.
                if (this.Popup == null)
                {
                    this.Popup = new Popup();
                    this.Popup.Closed += this.Popup_Closed;
                    this.Popup.Child = new Border
                    {
                        Child = new ContentControl { Content = e.Content },
                        Background = System.Windows.Media.Brushes.White
                    };
                    this.Popup.Placement = PlacementMode.Right;
                    this.Popup.PlacementTarget = this.OwnerCell;
                }

                // StaysOpen is forced on, so the popup survives until the mouse leaves the cell.
                this.Popup.StaysOpen = true;
                this.Popup.IsOpen = true;
            }

            /// <summary>
            /// 关闭弹出菜单。
            /// </summary>
            public void ClosePopupIfPossible()
            {
                if (this.Popup != null)
                {
                    // The reference is dropped at once, so the next open builds a fresh popup
                    // instead of reusing one that is still closing.
                    this.Popup.IsOpen = false;

                    // we cannot set DataContext(Cell) to null here
                    // because the popup is closed asynchronously
                    // setting it to null will recycle the ContentControl causing:
                    // 1. content disappear during the popup is closing
                    // 2. inconsistency within various control's binding target(s).
                    this.Popup = null;
                }
            }

            /// <summary>
            /// 对网格单元格事件类进行初始化。
            /// </summary>
            /// <param name="e">网格单元格事件类对象</param>
            public void Initialize(BelneLia.TorroRex.GridControls.EventArgs.GridControlCellPopupEventArgs e)
            {
                // Default content is added only when the cell has more than one unit and its
                // current unit is non-empty and in the list. Otherwise e.Content stays null and no
                // popup appears. Example: units mm and cm with current mm give a combo; a single
                // unit, or a current unit missing from the list, gives nothing.
                var cell = this.OwnerCell.Cell;
                if (cell == null)
                {
                    return;
                }

                if (cell.UnitsSource == null)
                {
                    return;
                }

                if (cell.UnitsSource.Count() <= 1)
                {
                    return;
                }

                if (string.IsNullOrEmpty(cell.CurrentUnits))
                {
                    return;
                }

                if (!cell.UnitsSource.Contains(cell.CurrentUnits))
                {
                    return;
                }

                // The combo lists the units and binds its selected item two-way to the cell's
                // CurrentUnits, so choosing an entry changes the cell's unit directly.
                var combo = new ComboBox { ItemsSource = cell.UnitsSource };
                combo.SetBinding(Selector.SelectedItemProperty, new Binding("CurrentUnits") { Source = cell, Mode = BindingMode.TwoWay });

                e.Content = combo;
            }
            #endregion

            #region 事件处理函数
            /// <summary>
            /// 弹出菜单关闭。
            /// </summary>
            /// <param name="sender">事件源对象</param>
            /// <param name="e">事件参数</param>
            private void Popup_Closed(object sender, System.EventArgs e)
            {
                (sender as Popup).Closed -= this.Popup_Closed;

                // when popup is closed, set to null
                // recycle popup when necessary.
                this.Popup = null;
            }
            #endregion
        }

        /// <summary>
        /// 描述值属性变化子类。
        /// </summary>
        private class ValueChangeReporter
        {
            /// <summary>
            /// 保存变化前的值对象。
            /// </summary>
            private object _valueBeforeReport;

            /// <summary>
            /// 保存是否触发标志。
            /// </summary>
            private bool _isValueSaved;

            #region 构造函数
            /// <summary>
            /// 构造函数。
            /// </summary>
            /// <param name="cell">指定的网格单元格</param>
            public ValueChangeReporter(GridControlCell cell)
            {
                if (cell == null)
                {
                    throw new ArgumentNullException("cell");
                }

                this.OwnerCell = cell;
            }
            #endregion

            #region 属性
            /// <summary>
            /// 获取或设置网格单元格对象。
            /// </summary>
            private GridControlCell OwnerCell { get; set; }
            #endregion

            #region 成员函数
            /// <summary>
            /// 判断当前对象是否进入编辑模式。
            /// </summary>
            public void OnEnteringEditMode()
            {
                // The value is saved only when immediate reports are suppressed, and only once:
                // entering again before leaving keeps the first saved value.
                if (!this.OwnerCell.SupressImmediateChangeReport)
                {
                    return;
                }

                if (!this._isValueSaved)
                {
                    this._isValueSaved = true;
                    this._valueBeforeReport = this.OwnerCell.Cell.Value;
                }
            }

            /// <summary>
            /// 判断当前对象是否离开编辑模式。
            /// </summary>
            public void OnLeavingEditMode()
            {
                // A report is attempted only if a value was saved on entering. The flag is cleared
                // first, so the next session saves again.
                if (this._isValueSaved)
                {
                    this._isValueSaved = false;
                    this.TryReportValueChanged();
                }
            }

            /// <summary>
            /// 转发报告单元格值改变。
            /// </summary>
            /// <remarks>涉及TextBox编辑的情况，只有等到编辑完成之后(比如，离开编辑模式、弹出的缩放菜单失去焦点)，才会检测这个值的变化。</remarks>
            public void TryReportValueChanged()
            {
                // The current value is compared with the saved one using object.Equals, so two
                // nulls or equal boxed values count as unchanged. On a difference, the owning
                // table is told if its reports are enabled, and the saved value moves to the
                // current one either way. Example: saved 5 and current 7 reports 5 to 7; a later
                // call still at 7 reports nothing, so closing the drop-down and then leaving edit
                // mode report only once.
                var cell = this.OwnerCell.Cell;
                if (cell == null)
                {
                    return;
                }

                var currentValue = cell.Value;
                if (object.Equals(this._valueBeforeReport, currentValue))
                {
                    return;
                }

                if (cell.Row != null && 
                    cell.Row.DataTable != null &&
                    cell.Row.DataTable.IsCellValueChangedReportEnabled)
                {
                    cell.Row.DataTable.OnCellValueChanged(cell, this._valueBeforeReport, currentValue);
                }

                this._valueBeforeReport = currentValue;
            }
            #endregion
        }
        #endregion
    }
}
