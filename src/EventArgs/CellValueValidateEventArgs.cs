namespace BelneLia.TorroRex.GridControls.EventArgs
{
    /// <summary>
    /// Carries a value about to be written to a cell to the GridCellValidation handlers. Result
    /// starts as true; a handler rejects the value by setting it to false.
    /// </summary>
    public class CellValueValidateEventArgs : System.EventArgs
    {
        public CellValueValidateEventArgs()
        {
            this.Result = true;
        }

        /// <summary>
        /// The cell the value is meant for.
        /// </summary>
        public IDataCell Cell { get; set; }

        /// <summary>
        /// The value to validate.
        /// </summary>
        public object Value { get; set; }

        /// <summary>
        /// True to accept the value, false to reject it. With several handlers the last assignment
        /// wins.
        /// </summary>
        public bool Result { get; set; }
    }
}
