using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace BelneLia.TorroRex.GridControls.Internal
{
    /// <summary>
    /// Times blocks of code in debug builds and writes each elapsed time to the debug output, as
    /// "[Timing GridControl#12345]   DataTable.OnRowValuesQueried: 0.152 ms" (indented by nesting).
    /// Every call is compiled only when DEBUG is defined.
    /// </summary>
    /// <remarks>
    /// A block is labelled with the report key registered last (the grid whose constructor ran
    /// last). Each End closes the newest open block, so blocks may nest. A Begin without its End
    /// stays open below the later blocks without disturbing them; the oldest blocks are dropped
    /// once too many are open.
    /// </remarks>
    internal static class TimingDebugger
    {
        /// <summary>
        /// At most this many blocks stay open; more means some were never ended.
        /// </summary>
        private const int MaxOpenBlocks = 32;

        private static readonly List<OpenBlock> OpenBlocks = new List<OpenBlock>();

        private static string _reportKey = "(no key)";

        /// <summary>
        /// Makes the given object, usually a grid, the label of the blocks that begin from now on.
        /// </summary>
        [Conditional("DEBUG")]
        public static void RegisterTimingReportKey(object key)
        {
            _reportKey = key == null ? "(no key)" : key.GetType().Name + "#" + RuntimeHelpers.GetHashCode(key).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Drops the open blocks of the current report key without reporting them.
        /// </summary>
        [Conditional("DEBUG")]
        public static void Reset()
        {
            OpenBlocks.RemoveAll(block => block.ReportKey == _reportKey);
        }

        /// <summary>
        /// Starts timing a block; the matching <see cref="EndTimingBlock"/> reports it.
        /// </summary>
        [Conditional("DEBUG")]
        public static void BeingTimingBlock(string blockName)
        {
            if (OpenBlocks.Count >= MaxOpenBlocks)
            {
                OpenBlocks.RemoveAt(0);
            }

            OpenBlocks.Add(new OpenBlock { ReportKey = _reportKey, Name = blockName, Watch = Stopwatch.StartNew() });
        }

        /// <summary>
        /// Ends the newest open block and writes its elapsed time to the debug output. It does
        /// nothing when no block is open.
        /// </summary>
        [Conditional("DEBUG")]
        public static void EndTimingBlock()
        {
            if (OpenBlocks.Count == 0)
            {
                return;
            }

            int depth = OpenBlocks.Count - 1;
            OpenBlock block = OpenBlocks[depth];
            OpenBlocks.RemoveAt(depth);

            Debug.WriteLine(string.Format(CultureInfo.InvariantCulture,
                                          "[Timing {0}] {1}{2}: {3:F3} ms",
                                          block.ReportKey,
                                          new string(' ', depth * 2),
                                          block.Name,
                                          block.Watch.Elapsed.TotalMilliseconds));
        }

        private sealed class OpenBlock
        {
            public string ReportKey { get; set; }

            public string Name { get; set; }

            public Stopwatch Watch { get; set; }
        }
    }
}
