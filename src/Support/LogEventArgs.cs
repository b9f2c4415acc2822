/*
 * Carries a single formatted log line to listeners of AppController's log event; the message can
 * also be replaced by a listener.
 */
using System;

namespace Support
{
    class LogEventArgs : EventArgs
    {
        private string message;

        internal LogEventArgs(string message)
        {
            this.message = message;
        }

        internal string GetMessage()
        {
            return this.message;
        }

        internal void SetMessage(string value)
        {
            this.message = value;
        }
    }
}
