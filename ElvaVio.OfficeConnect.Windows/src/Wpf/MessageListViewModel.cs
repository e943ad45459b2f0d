namespace ElvaVio.OfficeConnect.Windows.Wpf
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Windows.Input;
    using ElvaVio.Common;
    using ElvaVio.OfficeConnect.Clients.Interfaces;
    using ElvaVio.OfficeConnect.Common;

    /// <summary>
    /// The messages of one document shown in the <see cref="MessageList"/>, with a filter toggle
    /// for each message type; a message jumps to its sheet and cell in the document.
    /// </summary>
    public class MessageListViewModel : INotifyPropertyChanged
    {
        private readonly ILocationSelectionClient locationSelectionClient;
        /// <summary>
        /// All three filters start on, so every message shows until a toggle is turned off.
        /// </summary>
        private bool showErrors = true;
        private bool showWarnings = true;
        private bool showInformation = true;

        public MessageListViewModel(ILocationSelectionClient locationSelectionClient, Action closeAction)
        {
            this.locationSelectionClient = locationSelectionClient ?? throw new ArgumentNullException(nameof(locationSelectionClient));
            // closeAction is checked here because CloseListCommand calls it without a check.
            if (closeAction == null)
            {
                throw new ArgumentNullException(nameof(closeAction));
            }

            this.CloseCommand = new CloseListCommand(closeAction);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raised when a message type filter is turned on or off.
        /// </summary>
        public event EventHandler<MessageListSettingsChangedEventArgs> SettingsChanged;

        public ObservableCollection<DocumentMessage> Messages { get; } = new ObservableCollection<DocumentMessage>();

        public ICommand CloseCommand { get; }

        public bool ShowErrors
        {
            get => this.showErrors;
            set => this.SetFilter(ref this.showErrors, value, ResultMessageType.Error);
        }

        public bool ShowWarnings
        {
            get => this.showWarnings;
            set => this.SetFilter(ref this.showWarnings, value, ResultMessageType.Warning);
        }

        public bool ShowInformation
        {
            get => this.showInformation;
            set => this.SetFilter(ref this.showInformation, value, ResultMessageType.Information);
        }

        /// <summary>
        /// Worked out on each read. Only LoadMessages and SetFilter announce a change, so editing
        /// Messages directly doesn't raise it.
        /// </summary>
        public bool HasVisibleMessage => this.Messages.Any(this.ShouldDisplayMessage);

        /// <summary>
        /// Replaces the listed messages.
        /// </summary>
        public void LoadMessages(IEnumerable<DocumentMessage> messages)
        {
            this.Messages.Clear();
            // A null sequence leaves the list empty.
            foreach (var message in messages ?? Enumerable.Empty<DocumentMessage>())
            {
                this.Messages.Add(message);
            }

            this.OnPropertyChanged(nameof(this.HasVisibleMessage));
        }

        /// <summary>
        /// Whether the filters let the message through; messages of other types always show.
        /// </summary>
        public bool ShouldDisplayMessage(DocumentMessage message)
        {
            if (message == null)
            {
                // A null message never shows, whatever the filters say.
                return false;
            }

            switch (message.MessageType)
            {
                case ResultMessageType.Error:
                    return this.ShowErrors;
                case ResultMessageType.Warning:
                    return this.ShowWarnings;
                case ResultMessageType.Information:
                    return this.ShowInformation;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Moves to the message's sheet, and to its cell, row or column when it has an address;
        /// a message of the whole document moves nowhere.
        /// </summary>
        public void SelectLocation(DocumentMessage message)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }

            // A non-empty sheet key wins over the sheet name, and the address is passed on even
            // when it is empty.
            if (message is DocumentMessage<Guid> keyedMessage && keyedMessage.SheetKey != Guid.Empty)
            {
                this.locationSelectionClient.SelectLocation(keyedMessage.SheetKey, message.Address);
            }
            else if (!string.IsNullOrEmpty(message.Sheet))
            {
                // Without an address only the sheet is selected. A message with neither a key nor
                // a sheet name selects nothing.
                if (message.Address.IsEmpty)
                {
                    this.locationSelectionClient.SelectLocation(message.Sheet);
                }
                else
                {
                    this.locationSelectionClient.SelectLocation(message.Sheet, message.Address);
                }
            }
        }

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// propertyName comes from the calling setter, for example "ShowErrors". An unchanged value
        /// raises nothing.
        /// </summary>
        private void SetFilter(ref bool field, bool value, ResultMessageType messageType, [CallerMemberName] string propertyName = null)
        {
            if (field == value)
            {
                return;
            }

            field = value;
            // The property events go out before SettingsChanged, so its handlers already see the
            // new filter and HasVisibleMessage.
            this.OnPropertyChanged(propertyName);
            this.OnPropertyChanged(nameof(this.HasVisibleMessage));
            this.SettingsChanged?.Invoke(this, new MessageListSettingsChangedEventArgs(messageType, value));
        }

        private sealed class CloseListCommand : ICommand
        {
            private readonly Action closeAction;

            public CloseListCommand(Action closeAction)
            {
                this.closeAction = closeAction;
            }

            /// <summary>
            /// CanExecute is always true, so the event never needs to fire and handlers are
            /// dropped.
            /// </summary>
            public event EventHandler CanExecuteChanged
            {
                add { }
                remove { }
            }

            public bool CanExecute(object parameter) => true;

            public void Execute(object parameter) => this.closeAction();
        }
    }
}
