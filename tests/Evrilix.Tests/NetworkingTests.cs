/*
 * Integration tests for the networking. The first starts the server under mono on a free port and
 * joins it with the app's Client through a fresh MainForm and with a second bare Connection. It
 * checks that a subtitle added by one side reaches the other with the server's ID, that the user
 * list shows both users, and that loading a file sends a clear. The second checks that 20000
 * queued messages are written once each and in order. WaitFor polls for up to 10 seconds while
 * pumping Windows Forms messages, so that BeginInvoke callbacks can run.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using Evrilix.Networking;
using Xunit;

namespace Evrilix.Tests
{
    public class NetworkingTests
    {
        static void WaitFor(Func<bool> Condition)
        {
            var Clock = Stopwatch.StartNew();
            while (!Condition() && Clock.ElapsedMilliseconds < 10000)
            {
                // Without pumping, the form's BeginInvoke updates would never run on this test
                // thread and the user list would stay empty.
                Application.DoEvents();
                System.Threading.Thread.Sleep(20);
            }
            Assert.True(Condition());
        }

        [Fact]
        public void EditorsShareSubtitlesThroughTheServer()
        {
            // Binding port 0 lets the system pick a free port, which is then released for the
            // server to take.
            var Free = new TcpListener(IPAddress.Loopback, 0);
            Free.Start();
            int Port = ((IPEndPoint) Free.LocalEndpoint).Port;
            Free.Stop();
            string ServerExe = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory.Replace("/tests/Evrilix.Tests/", "/stubs/EvrilixServer/"), "EvrilixServer.exe");
            Process Server = Process.Start("mono", "\"" + ServerExe + "\" " + Port + " secret");
            var Other = new Connection();
            // Windows Forms' check that controls are changed only on their own thread.
            Control.CheckForIllegalCrossThreadCalls = true;
            try
            {
                // The server process needs time to start listening, so the test retries until a
                // connection is accepted.
                WaitFor(() =>
                {
                    try { new TcpClient("localhost", Port).Close(); return true; }
                    catch (SocketException) { return false; }
                });
                // The shared static list is emptied so that earlier tests leave no subtitles
                // behind.
                Subtitles.Primary.List.Clear();
                Program.frm = new MainForm();
                Program.frm.Show();

                Assert.True(Client.Connect("localhost", Port));
                Client.Authenticate("secret");
                WaitFor(() => Client.Connected);

                var Sub = new Subtitle("Shared", 1000, 2000);
                Subtitles.Primary.List.Add(Sub);
                Client.AddSubtitle(Sub);
                // The server echoes AddSubtitle with its new ID to every authenticated connection,
                // the sender included. The test waits until that ID is on Sub.
                WaitFor(() => Sub.ID != 0);

                var Received = new List<Command>();
                // The handler is joined before Connect so that no message goes unseen. The lock is
                // needed because it runs on the connection's thread.
                Other.OnMessageReceived += (Command, Connection) => { lock (Received) Received.Add(Command); };
                Other.Connect(new TcpClient("localhost", Port));
                // The server compares the first parameter with the MD5 of its own password and
                // takes the second as the user's name.
                Other.Send(Command.Get(Command.Actions.Authenticate, new[] { Networking.Encoder.MD5("secret"), "other" }));

                WaitFor(() => { lock (Received) return Received.Exists(C => C.Action == Command.Actions.AddSubtitle); });
                Command Added;
                lock (Received)
                    Added = Received.Find(C => C.Action == Command.Actions.AddSubtitle);
                // On authentication the server replays its stored list, so the other connection
                // gets the subtitle as text, start, length and server ID.
                Assert.Equal(new[] { "Shared", "1000", "2000", Sub.ID.ToString() }, Added.Parameters);
                ListBox.ObjectCollection Users = Program.frm.NetworkingControls.userList.Items;
                // Two users: the form's own client and "other".
                WaitFor(() => Users.Count == 2 && Users.Contains("other"));

                // A fresh load replaces the server's list as well as the local one.
                Subtitles.Primary.Load(SubtitlesTests.WriteTemp("in.srt", System.Text.Encoding.UTF8.GetBytes(SubtitlesTests.Srt)));
                WaitFor(() => { lock (Received) return Received.Exists(C => C.Action == Command.Actions.ClearSubtitles); });
            }
            finally
            {
                // The cross-thread check is switched back off, and the client state is reset, so
                // that later tests start from a plain state.
                Control.CheckForIllegalCrossThreadCalls = false;
                if (Client.Connection != null)
                    Client.Connection.Disconect();
                Client.Connected = false;
                Server.Kill();
            }
        }

        [Fact]
        public void ConnectionWritesEveryMessageOnceInOrder()
        {
            var Listener = new TcpListener(IPAddress.Loopback, 0);
            Listener.Start();
            var Sender = new Connection();
            Sender.Connect(new TcpClient("localhost", ((IPEndPoint) Listener.LocalEndpoint).Port));
            TcpClient Receiver = Listener.AcceptTcpClient();
            // The timeout makes a lost message fail the test instead of hanging it.
            Receiver.GetStream().ReadTimeout = 10000;
            var Reader = new System.IO.StreamReader(Receiver.GetStream());
            // The writing thread takes messages off the queue while this thread adds them.
            for (int i = 0; i < 20000; i++)
                Sender.Send(Command.Get(Command.Actions.AddSubtitle, new[] { i.ToString() }));
            // Each line parses back to its own index, which proves that no message was lost,
            // repeated or reordered.
            for (int i = 0; i < 20000; i++)
                Assert.Equal(new[] { i.ToString() }, new Command(Reader.ReadLine()).Parameters);
            Sender.Disconect();
            Listener.Stop();
        }
    }
}
