// Stand-in for the collaboration server, which is not part of this project: it keeps one list of
// subtitles and passes the editors' changes on to each other, over the project's own Connection.
// Start: mono EvrilixServer.exe PORT PASSWORD
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using Evrilix.Networking;

namespace EvrilixServer
{
    class Program
    {
        static string PasswordHash;
        static int NextID = 1;
        // Each stored subtitle is its AddSubtitle parameters: text, start, length, ID.
        static List<string[]> Store = new List<string[]>();
        static List<Connection> Connections = new List<Connection>();

        static void Main(string[] args)
        {
            PasswordHash = Encoder.MD5(args[1]);
            var Listener = new TcpListener(IPAddress.Any, Convert.ToInt32(args[0]));
            Listener.Start();
            Log.Add("Listening on port " + args[0], Log.Types.Notice);

            while (true)
            {
                TcpClient Client = Listener.AcceptTcpClient();
                // The handlers are joined before the connection starts reading, so that no
                // message is read without them.
                var Connection = new Connection();
                Connection.OnMessageReceived += OnMessageReceived;
                Connection.Disconected += OnDisconected;
                lock (Store)
                    Connections.Add(Connection);
                Connection.Connect(Client);
            }
        }

        static void OnMessageReceived(Command Command, Connection Connection)
        {
            string[] Params = Command.Parameters.ToArray();
            lock (Store)
            {
                if (Command.Action == Command.Actions.Authenticate)
                {
                    if (Params[0] != PasswordHash)
                    {
                        Connection.Send(Command.Get(Command.Actions.AuthenticateFail));
                        return;
                    }
                    Connection.Name = Params[1];
                    Connection.Authenticated = true;
                    Connection.Send(Command.Get(Command.Actions.AuthenticateOk));
                    foreach (string[] Sub in Store)
                        Connection.Send(Command.Get(Command.Actions.AddSubtitle, Sub));
                    SendUsers();
                    return;
                }
                if (!Connection.Authenticated)
                    return;

                if (Command.Action == Command.Actions.AddSubtitle)
                {
                    Params[3] = (NextID++).ToString();
                    Store.Add(Params);
                    SendAll(Command.Get(Command.Actions.AddSubtitle, Params), null);
                    return;
                }
                if (Command.Action == Command.Actions.UpdateSubtitle)
                {
                    string[] Sub = Find(Params[3]);
                    if (Sub != null)
                        Array.Copy(Params, Sub, 3);
                }
                else if (Command.Action == Command.Actions.UpdateSubtitleValues)
                {
                    string[] Sub = Find(Params[2]);
                    if (Sub != null)
                        Array.Copy(Params, 0, Sub, 1, 2);
                }
                else if (Command.Action == Command.Actions.DeleteSubtitle)
                    Store.Remove(Find(Params[0]));
                else if (Command.Action == Command.Actions.ClearSubtitles)
                    Store.Clear();
                else
                    return;
                SendAll(Command.Get(Command.Action, Params), Connection);
            }
        }

        static void OnDisconected(Connection Connection)
        {
            lock (Store)
            {
                Connections.Remove(Connection);
                SendUsers();
            }
        }

        static string[] Find(string ID)
        {
            return Store.Find(Sub => Sub[3] == ID);
        }

        /// <summary>
        /// Sends the command to every authenticated connection but the one named.
        /// </summary>
        static void SendAll(string Command, Connection Except)
        {
            foreach (Connection Connection in Connections)
                if (Connection.Authenticated && Connection != Except)
                    Connection.Send(Command);
        }

        static void SendUsers()
        {
            var Names = new List<string>();
            foreach (Connection Connection in Connections)
                if (Connection.Authenticated)
                    Names.Add(Connection.Name);
            SendAll(Command.Get(Command.Actions.ReloadUsers, Names.ToArray()), null);
        }
    }
}
