/*
 * A serializable holder for copied grid text and its header text, with FormatString giving the
 * fixed clipboard format name "GridData".
 */
namespace BelneLia.TorroRex.GridControls.EventArgs
{
    using System;

    [Serializable]
    public class GridClipboardObject
    {
        public string Content { get; set; }

        public string Header { get; set; }

        public static string FormatString
        {
          get
            {
            return "GridData";
            }
        }
    }
}
