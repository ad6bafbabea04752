using System;
using System.Globalization;
using System.Linq;

namespace PilotsHubApp.Common
{
    /// <summary>
    /// A log message. Always has a <see cref="Level"/>, <see cref="Message"/> and zero or more additional args.
    /// The <see cref="Message"/> can contain zero or more placeholders (e.g {0}, {1}, ...) which
    /// will be initialized with the associated <see cref="Args"/> entries.
    /// </summary>
    public class LogMessage
    {
        /// <summary>
        /// Level of this message (e.g. Verbose, Debug, Info, ...)
        /// </summary>
        public string Level;

        /// <summary>
        /// Message text. Can contain {0}, {1}, ... placeholders
        /// </summary>
        public string Message;

        /// <summary>
        /// Data referenced by the placeholders in <see cref="Message"/>
        /// </summary>
        public object[] Args;

        /// <summary>
        /// Constructs a new log message
        /// </summary>
        /// <param name="level">Message log level</param>
        /// <param name="message">Message text</param>
        /// <param name="args">Data for message placeholders</param>
        public LogMessage(string level, string message, object[] args)
        {
            this.Level = level;
            this.Message = message;
            this.Args = args;
        }

        public override string ToString()
        {
            string formattedText = Message;

            // Without args the message is kept verbatim, so literal braces in it do not make
            // string.Format throw; Args must not be null.
            if (Args.Any())
            {
                // The invariant culture keeps numbers and dates in one format whatever the device
                // locale.
                formattedText = string.Format(CultureInfo.InvariantCulture, Message, Args);
            }

            // Timestamp padded to 25 characters and level to 15 give aligned columns, e.g. "Info"
            // followed by 11 spaces before the text.
            formattedText = string.Format(CultureInfo.InvariantCulture, "{0,-25} {1,-15} {2}", DateTime.Now, Level, formattedText);

            return formattedText;
        }
    }
}
