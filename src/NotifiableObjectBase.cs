using System.ComponentModel;
using System.Windows;

namespace BelneLia.TorroRex.GridControls
{
    /// <summary>
    /// Base of the data objects a grid binds to. It adds property change notification to a
    /// <see cref="DependencyObject"/>, so CLR properties and the indexer of a subclass can be bound.
    /// </summary>
    public abstract class NotifiableObjectBase : DependencyObject, INotifyPropertyChanged
    {
        /// <summary>
        /// The name WPF listens to for changes of any indexer value, such as a cell binding to [C0].
        /// </summary>
        private const string IndexerName = "Item[]";

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Makes every binding to the indexer of this object, such as [C0] and [C1] on a row, read
        /// its value again.
        /// </summary>
        public void RaiseIndexerPropertyChanged()
        {
            this.RaisePropertyChanged(IndexerName);
        }

        /// <summary>
        /// Raises <see cref="PropertyChanged"/> for the specific property.
        /// </summary>
        /// <param name="propertyName">The name of the changed property.</param>
        protected void RaisePropertyChanged(string propertyName)
        {
            var handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
