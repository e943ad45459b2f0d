namespace ElvaVio.OfficeConnect.Windows.Wpf
{
    using System;
    using ElvaVio.Common;

    /// <summary>
    /// Tells which message type filter of a message list was turned on or off.
    /// </summary>
    public class MessageListSettingsChangedEventArgs : EventArgs
    {
        public MessageListSettingsChangedEventArgs(ResultMessageType resultMessageType, bool isEnabled)
        {
            this.ResultMessageType = resultMessageType;
            this.IsEnabled = isEnabled;
        }

        public ResultMessageType ResultMessageType { get; }

        public bool IsEnabled { get; }
    }
}
