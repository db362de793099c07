/*
 * Wraps one TCP link as line-based text messages, with one background thread reading and another
 * writing. Send only appends a line to a queue, and the writing thread polls that queue, writes
 * the oldest line and flushes. The reading thread turns each received line into a Command and
 * hands it to OnMessageReceived on that same thread. A read or write error calls Disconect, which
 * clears the Connected flag that both loops test, closes the socket and raises Disconected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;

namespace Evrilix.Networking
{
    public class Connection
    {
        public event MessageReceivedHandler OnMessageReceived;
        public event ConnectionDisconectedHandler Disconected;

        /// <summary>
        /// Outgoing lines in send order; Send adds them and the writing thread removes them, both
        /// under its lock.
        /// </summary>
        protected List<string> Queue = new List<string>();

        protected TcpClient _Client;
        protected Thread ReadingThread;
        protected Thread WritingThread;

        private StreamReader Reader;
        private StreamWriter Writer;

        /// <summary>
        /// Starts true and is set false only by Disconect; it is the stop signal for both thread
        /// loops.
        /// </summary>
        protected bool Connected = true;
        public bool Authenticated = false;

        public string Name = "";

        public Connection()
        {
        }

        /// <summary>
        /// Starts both threads at once; the parameterless constructor leaves that to a later
        /// Connect call.
        /// </summary>
        public Connection(TcpClient ConnectionClient)
        {
            Connect(ConnectionClient);
        }

        public void Connect(TcpClient ConnectionClient)
        {
            _Client = ConnectionClient;

            // Reader and writer share the one network stream, with one line per message in each
            // direction.
            Reader = new StreamReader(_Client.GetStream());
            Writer = new StreamWriter(_Client.GetStream());

            ReadingThread = new Thread(ReadingThreadF);
            // Background threads do not keep the process running once the foreground threads have
            // ended.
            ReadingThread.IsBackground = true;

            ReadingThread.Start();

            WritingThread = new Thread(WritingThreadF);
            WritingThread.IsBackground = true;

            WritingThread.Start();
        }

        protected void ReadingThreadF()
        {
            while (Connected)
            {
                try
                {
                    string _Result = Reader.ReadLine();
                    // With no handler attached, the line is read and dropped.
                    if (OnMessageReceived != null)
                    {
                        Command Command = new Command(_Result);
                        string Params = "";
                        foreach (string param in Command.Parameters)
                        {
                            Params = Params + param + ", ";
                        }
                        Log.Add("GOT: " + Command.Action + " - " + Params, Log.Types.Notice);
                        // Handled here, one message after another in the order they came, so that
                        // none is handled before the AuthenticateOk ahead of it.
                        OnMessageReceived(Command, this);
                    }
                }
                catch
                {
                    Log.Add("User " + this.Name + " disconected", Log.Types.Error);

                    Disconect();
                }
            }
        }

        protected void WritingThreadF()
        {
            while (Connected)
            {
                try
                {
                    // Polls every 10 ms while the queue is empty, and returns as soon as the
                    // connection is marked closed.
                    while (Queue.Count < 1)
                    {
                        if (!Connected)
                            return;
                        Thread.Sleep(10);
                    }

                    // Send adds to the queue from other threads, so it is read and changed under
                    // its lock.
                    string Message;
                    lock (Queue)
                        Message = Queue[0];
                    Writer.WriteLine(Message);
                    Writer.Flush();

                    // The line is removed only after it has been written and flushed, so a write
                    // that throws leaves it at the head of the queue.
                    lock (Queue)
                        Queue.RemoveAt(0);
                }
                catch
                {
                    Log.Add("User " + this.Name + " disconected", Log.Types.Error);

                    Disconect();
                }
            }
        }

        public void Disconect()
        {
            Log.Add("Client disconected", Log.Types.Notice);

            Connected = false;
            Authenticated = false;
            _Client.Close();

            if (Disconected != null)
            {
                // Raised through BeginInvoke, so handlers run on a thread-pool thread and not on
                // the read or write thread that failed.
                Disconected.BeginInvoke(this, null, null);
            }
        }

        public void Send(string Command)
        {
            lock (Queue)
                Queue.Add(Command);
            // The line is parsed back into a Command only to log its action and parameters.
            Command comm = new Command(Command);
            string Params = "";
            foreach (string param in comm.Parameters)
            {
                Params = Params + " " + param;
            }
            Log.Add("SENT: " + comm.Action + Params, Log.Types.Notice);
        }
    }
}
