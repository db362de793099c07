/*
 * A panel that takes a server, port and password and connects or disconnects through the static
 * Client, then shows the connection state and the server's users. The connection's thread calls
 * back through NetworkingAuthenticated and NetworkingStopped. These update the labels, button and
 * list on the UI thread by way of BeginInvoke.
 */
using System;
using System.Windows.Forms;
using Evrilix.Networking;

namespace Evrilix
{
    /// <summary>
    /// Connects to a server to edit the subtitles together, and lists its users.
    /// </summary>
    public class NetworkingControls : UserControl
    {
        private Label hostLabel;
        private TextBox hostBox;
        private Label portLabel;
        private NumericUpDown portPicker;
        private Label passwordLabel;
        private TextBox passwordBox;
        private Button connectButton;
        private Label stateLabel;
        public ListBox userList;

        private void InitializeComponent()
        {
            this.hostLabel = new System.Windows.Forms.Label();
            this.hostBox = new System.Windows.Forms.TextBox();
            this.portLabel = new System.Windows.Forms.Label();
            this.portPicker = new System.Windows.Forms.NumericUpDown();
            this.passwordLabel = new System.Windows.Forms.Label();
            this.passwordBox = new System.Windows.Forms.TextBox();
            this.connectButton = new System.Windows.Forms.Button();
            this.stateLabel = new System.Windows.Forms.Label();
            this.userList = new System.Windows.Forms.ListBox();
            this.SuspendLayout();
            // hostLabel
            this.hostLabel.Location = new System.Drawing.Point(3, 6);
            this.hostLabel.Size = new System.Drawing.Size(60, 20);
            this.hostLabel.Text = "Server";
            // hostBox
            this.hostBox.Location = new System.Drawing.Point(66, 3);
            this.hostBox.Size = new System.Drawing.Size(150, 20);
            this.hostBox.Text = "localhost";
            // portLabel
            this.portLabel.Location = new System.Drawing.Point(3, 32);
            this.portLabel.Size = new System.Drawing.Size(60, 20);
            this.portLabel.Text = "Port";
            // portPicker
            this.portPicker.Location = new System.Drawing.Point(66, 29);
            this.portPicker.Size = new System.Drawing.Size(150, 20);
            this.portPicker.Maximum = 65535;
            this.portPicker.Value = 7000;
            // passwordLabel
            this.passwordLabel.Location = new System.Drawing.Point(3, 58);
            this.passwordLabel.Size = new System.Drawing.Size(60, 20);
            this.passwordLabel.Text = "Password";
            // passwordBox
            this.passwordBox.Location = new System.Drawing.Point(66, 55);
            this.passwordBox.Size = new System.Drawing.Size(150, 20);
            this.passwordBox.PasswordChar = '*';
            // connectButton
            this.connectButton.Location = new System.Drawing.Point(66, 81);
            this.connectButton.Size = new System.Drawing.Size(150, 23);
            this.connectButton.Text = "Connect";
            this.connectButton.Click += new System.EventHandler(this.connectButton_Click);
            // stateLabel
            this.stateLabel.Location = new System.Drawing.Point(3, 110);
            this.stateLabel.Size = new System.Drawing.Size(213, 20);
            this.stateLabel.Text = "Not connected";
            // userList
            this.userList.Location = new System.Drawing.Point(3, 133);
            this.userList.Size = new System.Drawing.Size(213, 130);
            // NetworkingControls
            this.Controls.AddRange(new Control[] {
            this.hostLabel, this.hostBox, this.portLabel, this.portPicker, this.passwordLabel, this.passwordBox,
            this.connectButton, this.stateLabel, this.userList});
            this.Name = "NetworkingControls";
            this.Size = new System.Drawing.Size(220, 270);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        public NetworkingControls()
        {
            InitializeComponent();
        }

        private void connectButton_Click(object sender, EventArgs e)
        {
            // The button chooses by Client.Connected. The label and button text change only when
            // the connection thread calls back, not here.
            if (Client.Connected)
                Client.Connection.Disconect();
            else if (Client.Connect(hostBox.Text, (int) portPicker.Value))
                Client.Authenticate(passwordBox.Text);
        }

        /// <summary>
        /// Called on the connection's thread once the server accepts the password.
        /// </summary>
        public void NetworkingAuthenticated()
        {
            BeginInvoke(new MethodInvoker(delegate
            {
                stateLabel.Text = "Connected";
                connectButton.Text = "Disconnect";
            }));
        }

        /// <summary>
        /// Called on the connection's thread when the connection ends or the password is refused.
        /// </summary>
        public void NetworkingStopped()
        {
            // Cleared at once, before the queued UI update, so that a click in between starts a
            // new connection instead of disconnecting.
            Client.Connected = false;
            BeginInvoke(new MethodInvoker(delegate
            {
                stateLabel.Text = "Not connected";
                connectButton.Text = "Connect";
                userList.Items.Clear();
            }));
        }
    }
}
