/*
 * Groups visible columns whose header spans the columns after it: a leader with HeaderColumnSpan
 * above 1 claims the next visible columns as slavers. PrepareColumnSpanInfomation rebuilds two
 * maps, one from each leader to its ordered slavers and one from each slaver back to its leader,
 * and the query methods read them. Both maps are created only together with HasColumnSpan becoming
 * true, so lookups check that flag first. ProcessColumnSpanHeaderWidth shifts the last slaver's
 * header back across the group. When any group exists, column reordering, record filtering,
 * freezing and the column chooser are switched off grid-wide.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace BelneLia.TorroRex.GridControls.Internal
{
    /// <summary>
    /// Represents a helper class in handling column span issues.
    /// </summary>
    internal class HeaderColumnSpanHelper
    {
        private readonly GridControl _gc;
        private Dictionary<DataColumn, List<DataColumn>> _columnSpanGroups;
        private Dictionary<DataColumn, DataColumn> _slaverToLeaders;

        public bool HasColumnSpan { get; private set; }

        public HeaderColumnSpanHelper(GridControl gc)
        {
            if (null == gc)
            {
                throw new ArgumentNullException("gc");
            }

            _gc = gc;
        }

        public void PrepareColumnSpanInfomation(bool hasColumnSpanHeaderSetting)
        {
            _columnSpanGroups = null;
            _slaverToLeaders = null;
            this.HasColumnSpan = false;

            if (!hasColumnSpanHeaderSetting)
            {
                return;
            }

            if (null != _gc.DataSource)
            {
                var columns = _gc.DataSource.Columns.Where(x => Visibility.Visible == x.Visibility).ToList();
                for (var i = 0; i < columns.Count; ++i)
                {
                    var leader = columns[i];
                    if (leader.HeaderColumnSpan <= 1)
                    {
                        continue;
                    }

                    // The span is clamped to the visible columns left after this one. With 5
                    // visible columns, a leader at index 3 with span 4 gets min(1, 3) = 1 slaver;
                    // the last column gets 0 and is skipped.
                    var columnSpanCount = Math.Min(columns.Count - 1 - i, leader.HeaderColumnSpan - 1);
                    if (columnSpanCount <= 0)
                    {
                        continue;
                    }

                    // Leaders and slavers lose sorting and visibility changes.
                    this.HasColumnSpan = true;
                    leader.CanChangeVisibility = false;
                    leader.CanSorting = false;

                    if (null == _columnSpanGroups)
                    {
                        _columnSpanGroups = new Dictionary<DataColumn, List<DataColumn>>();
                    }

                    if (null == _slaverToLeaders)
                    {
                        _slaverToLeaders = new Dictionary<DataColumn, DataColumn>();
                    }

                    var slavers = new List<DataColumn>();

                    for (var j = 0; j < columnSpanCount; ++j)
                    {
                        var slaver = columns[i + 1 + j];
                        slaver.CanChangeVisibility = false;
                        slaver.CanSorting = false;

                        slavers.Add(slaver);
                        _slaverToLeaders.Add(slaver, leader);
                    }

                    _columnSpanGroups.Add(leader, slavers);
                    // Skipping past the slavers keeps a slaver from becoming a leader, so each
                    // column lands in at most one group and the Add calls never meet a duplicate
                    // key.
                    i += columnSpanCount;
                }
            }

            if (this.HasColumnSpan)
            {
                _gc.AllowColumnReorder = false;
                _gc.AllowRecordFiltering = false;
                _gc.AllowColumnFreeze = false;
                _gc.AllowColumnChooser = false;
            }
        }

        public bool IsColumnSpanLeader(DataColumn column)
        {
            // The HasColumnSpan check guards the maps, which stay null when no group was built.
            if (this.HasColumnSpan && _columnSpanGroups.ContainsKey(column))
            {
                return true;
            }

            return false;
        }

        public bool IsColumnSpanSlaver(DataColumn column)
        {
            if (this.HasColumnSpan && _slaverToLeaders.ContainsKey(column))
            {
                return true;
            }

            return false;
        }

        public bool IsLastColumnSpanSlaver(DataColumn column)
        {
            // True only for the final column in its leader's group.
            return this.IsColumnSpanSlaver(column) && _columnSpanGroups[_slaverToLeaders[column]].LastOrDefault() == column;
        }

        public void ProcessColumnSpanHeaderWidth(DataColumn column)
        {
            if (null == column)
            {
                return;
            }

            if (false == this.HasColumnSpan)
            {
                return;
            }

            if (null == _slaverToLeaders)
            {
                return;
            }

            if (null == _columnSpanGroups)
            {
                return;
            }

            // Works from either a leader or a slaver of the group.
            DataColumn leader = null;
            if (_columnSpanGroups.ContainsKey(column))
            {
                leader = column;
            }
            else if (_slaverToLeaders.ContainsKey(column))
            {
                leader = _slaverToLeaders[column];
            }

            if (null == leader)
            {
                return;
            }

            var slaver = _columnSpanGroups[leader];
            var lastSlaver = slaver[slaver.Count - 1];
            // Nothing happens until the last slaver's header control exists.
            if (null == lastSlaver.HeaderControl)
            {
                return;
            }

            var margin = leader.TargetGridColumn.ActualWidth;
            for (var i = 0; i < slaver.Count - 1; ++i)
            {
                margin += slaver[i].TargetGridColumn.ActualWidth;
            }

            // The margin is the summed ActualWidth of the leader and every slaver except the last,
            // applied negatively. With widths 100, 80 and 60, the last header gets a left margin
            // of -180 and starts at the leader's left edge.
            lastSlaver.HeaderControl.Margin = new Thickness(-margin, 0, 0, 0);
        }

        public DataColumn GetColumnSpanLeader(DataColumn slaver)
        {
            // Uses the indexer directly, so it throws unless the column is a slaver; check
            // IsColumnSpanSlaver first.
            return _slaverToLeaders[slaver];
        }

        public IList<DataColumn> GetColumnSpanSlavers(DataColumn leader)
        {
            // Uses the indexer directly, so it throws unless the column is a leader; check
            // IsColumnSpanLeader first.
            return _columnSpanGroups[leader];
        }
    }
}
