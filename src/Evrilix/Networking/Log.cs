using System.Collections.Generic;

namespace Evrilix.Networking
{
    /// <summary>
    /// Holds a message with a severity. Add has an empty body, so nothing is stored in Logs or
    /// shown.
    /// </summary>
    internal class Log
    {
        protected static List<Log> Logs = new List<Log>();

        protected string _Message = "";
        protected Types _Type;

        public string Message
        {
            get { return _Message; }
        }

        public Types Type
        {
            get { return _Type; }
        }

        public Log(string Message, Types Type)
        {
            _Message = Message;
            _Type = Type;
        }

        /// <summary>
        /// Every caller's message is dropped here, including unknown-command warnings.
        /// </summary>
        public static void Add(string Message, Types Type)
        {
        }

        public enum Types
        {
            Error,
            Warning,
            Notice
        }
    }
}
