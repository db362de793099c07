/*
 * Keeps the client's single link to a subtitle server in static state and syncs the shared
 * subtitle list over it. Connect builds a Connection, hooks its message and disconnect events, and
 * marks the client as authenticating, after which Authenticate must send the password hash and a
 * user name. Until the server answers AuthenticateOk, incoming messages are only checked for the
 * authentication result. Until then the outgoing subtitle methods also do nothing, because
 * Connected is still false. Once authenticated, each received command edits Subtitles.Primary
 * under its lock, and local edits are sent in the same parameter order the receiver reads.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Evrilix.Networking;
using System.Net.Sockets;
using System.Windows.Forms;

namespace Evrilix.Networking
{
    class Client
    {
        /// <summary>
        /// Set only on AuthenticateOk; every outgoing subtitle method checks it, so nothing is sent
        /// before the server has accepted the password.
        /// </summary>
        public static bool Connected = false;
        /// <summary>
        /// True from a successful Connect until the server answers with AuthenticateOk or
        /// AuthenticateFail.
        /// </summary>
        public static bool Authenticating = false;

        /// <summary>
        /// Replaced by each call to Connect; the message handler and Authenticate reach the live
        /// link through it.
        /// </summary>
        public static Connection Connection;

        /// <summary>
        /// Hands the disconnect to the networking controls; Connection raises this event through
        /// BeginInvoke, so it runs off the reading and writing threads.
        /// </summary>
        public static void ConnectionDisconected(Connection con)
        {
            Program.frm.NetworkingControls.NetworkingStopped();
        }

        /// <summary>
        /// Called on the connection's reading thread for each parsed line. Before authentication
        /// only AuthenticateOk and AuthenticateFail are acted on, and any other command is dropped.
        /// </summary>
        public static void OnMessageReceived(Command command, Connection connection)
        {
            if (connection.Authenticated)
            {
                if (command.Action == Command.Actions.ClearSubtitles)
                {
                    // Every edit of the list locks Subtitles.Primary, so it cannot overlap with
                    // other code that takes the same lock.
                    lock (Subtitles.Primary)
                    {
                        Subtitles.Primary.List.Clear();
                    }
                }
                else if (command.Action == Command.Actions.UpdateSubtitle)
                {
                    // Parameters are text, start, length and ID, the order UpdateSubtitle below
                    // sends them in; an unknown ID changes nothing and adds nothing.
                    int _ID = Convert.ToInt32(command.Parameters[3]);
                    lock (Subtitles.Primary)
                    {
                        foreach (Subtitle _sub in Subtitles.Primary.List)
                        {
                            if (_sub.ID == _ID)
                            {
                                _sub.Text = command.Parameters[0];
                                _sub.start = Convert.ToInt32(command.Parameters[1]);
                                _sub.length = Convert.ToInt32(command.Parameters[2]);
                                break;
                            }
                        }
                    }
                }
                else if (command.Action == Command.Actions.DeleteSubtitle)
                {
                    lock (Subtitles.Primary)
                    {
                        int _ID = Convert.ToInt32(command.Parameters[0]);
                        foreach (Subtitle _sub in Subtitles.Primary.List)
                        {
                            if (_sub.ID == _ID)
                            {
                                // Removing inside foreach works only because the break right after
                                // ends the enumeration before it would move on.
                                Subtitles.Primary.List.Remove(_sub);
                                break;
                            }
                        }
                    }
                }
                else if (command.Action == Command.Actions.UpdateSubtitleValues)
                {
                    // Parameters are start, length and ID; for example {"1200", "800", "7"} moves
                    // subtitle 7 to start 1200 with length 800 and keeps its text.
                    int ID = Convert.ToInt32(command.Parameters[2]);
                    lock (Subtitles.Primary)
                    {
                        foreach (Subtitle _sub in Subtitles.Primary.List)
                        {
                            if (_sub.ID == ID)
                            {
                                _sub.start = Convert.ToInt32(command.Parameters[0]);
                                _sub.length = Convert.ToInt32(command.Parameters[1]);
                                break;
                            }
                        }
                    }
                }
                else if (command.Action == Command.Actions.AddSubtitle)
                {
                    // Same order as AddSubtitle sends: text, start, length, ID.
                    Subtitle _sub = new Subtitle(command.Parameters[0], Convert.ToInt32(command.Parameters[1]), Convert.ToInt32(command.Parameters[2]));
                    _sub.ID = Convert.ToInt32(command.Parameters[3]);

                    lock (Subtitles.Primary)
                    {
                        List<Subtitle> subs = Subtitles.Primary.List;
                        Subtitle item = null;

                        // A subtitle already in the list with the same text, start and length
                        // counts as the same one: it only takes the incoming ID, so no duplicate
                        // is added.
                        foreach (Subtitle sub in subs)
                        {
                            if (_sub.length == sub.length && _sub.start == sub.start && _sub.Text == sub.Text)
                            {
                                item = sub;
                                break;
                            }
                        }

                        if (item != null)
                        {
                            item.ID = _sub.ID;
                        }
                        else
                        {
                            Subtitles.Primary.List.Add(_sub);
                        }
                    }
                }
                else if (command.Action == Command.Actions.ReloadUsers)
                {
                    // The list is a control, so it is changed on the window's thread.
                    Program.frm.NetworkingControls.BeginInvoke(new MethodInvoker(delegate
                    {
                        Program.frm.NetworkingControls.userList.Items.Clear();
                        // The parameters are the user names, and the list is rebuilt from them in
                        // order.
                        foreach (string user in command.Parameters)
                        {
                            Program.frm.NetworkingControls.userList.Items.Add(user);
                        }
                    }));
                }
            }
            else
            {
                if (command.Action == Command.Actions.AuthenticateOk)
                {
                    // Connected is raised here, not in Connect, and this is what lets the outgoing
                    // subtitle methods start sending.
                    Client.Connection.Authenticated = true;
                    Client.Authenticating = false;
                    Client.Connected = true;
                    Program.frm.NetworkingControls.NetworkingAuthenticated();
                }
                else if (command.Action == Command.Actions.AuthenticateFail)
                {
                    MessageBox.Show("Your password did not match the server password.", "Could not connect", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    Client.Connection.Authenticated = false;
                    Program.frm.NetworkingControls.NetworkingStopped();
                    Client.Authenticating = false;
                }
            }
        }





        #region users

        /// <summary>
        /// Sends Encoder.MD5 of the password and a user name made of the system user name plus a
        /// random number from 0 to 999, so "user" becomes, for example, "user417".
        /// </summary>
        public static void Authenticate(string Password)
        {
            string[] param = { Encoder.MD5(Password), System.Environment.UserName + new Random().Next(0, 1000).ToString() };
            Connection.Send(Command.Get(Command.Actions.Authenticate, param));
        }

        #endregion users


        #region subtitles

        /// <summary>
        /// Sends text, start, length and ID, the order OnMessageReceived reads; before
        /// authentication has set Connected, nothing is even queued.
        /// </summary>
        public static void AddSubtitle(Subtitle sub)
        {
            if (Connected)
            {
                string[] param = { sub.Text, sub.start.ToString(), sub.length.ToString(), sub.ID.ToString() };
                Connection.Send(Command.Get(Command.Actions.AddSubtitle, param));
            }
        }

        public static void ClearSubtitles()
        {
            if (Connected)
            {
                // No parameters: the receiver clears its whole list.
                string[] param = { };
                Connection.Send(Command.Get(Command.Actions.ClearSubtitles, param));
            }
        }

        public static void DeleteSubtitle(Subtitle sub)
        {
            if (Connected)
            {
                // Only the ID travels; the receiver removes the first subtitle with that ID.
                string[] param = { sub.ID.ToString() };
                Connection.Send(Command.Get(Command.Actions.DeleteSubtitle, param));
            }
        }

        public static void UpdateSubtitle(Subtitle sub)
        {
            if (Connected)
            {
                // Sends the whole subtitle, text included, whereas UpdateSubtitleValues sends only
                // the timing.
                string[] param = { sub.Text, sub.start.ToString(), sub.length.ToString(), sub.ID.ToString() };
                Connection.Send(Command.Get(Command.Actions.UpdateSubtitle, param));
            }
        }

        public static void UpdateSubtitleValues(Subtitle sub)
        {
            if (Connected)
            {
                string[] param = { sub.start.ToString(), sub.length.ToString(), sub.ID.ToString() };
                Connection.Send(Command.Get(Command.Actions.UpdateSubtitleValues, param));
            }
        }

        #endregion subtitles



        /// <summary>
        /// Returns true once the TCP link is open and the read and write threads are running; it
        /// does not wait for authentication, so Authenticate must follow. Any failure, such as an
        /// unresolvable host or a refused port, is shown to the user and returns false.
        /// </summary>
        public static bool Connect(string Host, int Port)
        {
            try
            {
                Connection = new Connection();
                Connection.OnMessageReceived += new MessageReceivedHandler(OnMessageReceived);
                Connection.Disconected += new ConnectionDisconectedHandler(ConnectionDisconected);
                Connection.Connect(new TcpClient(Host, Port));

                // Marks the wait for the server's answer to Authenticate; OnMessageReceived clears
                // it.
                Authenticating = true;

                return true;
            }
            catch
            {
                MessageBox.Show("An error occured while trying to connect.\nCheck that the server IP and port are correct.", "Unable to connect", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return false;
            }
        }
    }
}
