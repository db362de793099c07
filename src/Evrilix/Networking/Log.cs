using System.Collections.Generic;

namespace Evrilix.Networking
{
    /// <summary>
    /// Holds a message with a severity.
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
        /// Stores the entry in Logs and writes it to standard output.
        /// </summary>
        public static void Add(string Message, Types Type)
        {
            lock (Logs)
                Logs.Add(new Log(Message, Type));
            System.Console.WriteLine(Type + ": " + Message);
        }

        public enum Types
        {
            Error,
            Warning,
            Notice
        }
    }
}
