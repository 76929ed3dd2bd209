/*
 * Holds event data for a command that is about to run: the routed event, its source, the command,
 * and a Cancel flag that handlers may set.
 */
namespace BelneLia.TorroRex.GridControls.EventArgs
{
    using System.Windows;
    using System.Windows.Input;

    /// <summary>
    /// Represents the event data for the CommandExecuting event.
    /// </summary>
    public class CommandExecutingEventArgs : RoutedEventArgs
    {
        public ICommand Command { get; private set; }

        public bool Cancel { get; set; }

        public CommandExecutingEventArgs(ICommand command, RoutedEvent routedEvent, object source)
            : base(routedEvent, source)
        {
            // A command is required, so handlers can always read Command without a null check.
            if (command == null) throw new System.ArgumentNullException("command");
            this.Command = command;
        }
    }
}
