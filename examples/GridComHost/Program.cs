// Plays the COM container's part (a FoxPro form, say): creates the control, sets its
// properties, handles its events and calls its methods.
using System;
using System.Windows.Forms;
using ComWfcVfpClient;
using NetComGrid;

namespace GridComHost
{
    /// <summary>
    /// The grid is created with the form, so its handlers and properties are in place before the
    /// form is shown and the user can click.
    /// </summary>
    public class HostForm : Form
    {
        private GridCom grid = new GridCom();
        private TextBox txtFrom = new TextBox();
        private TextBox txtTo = new TextBox();

        public HostForm(string endPointUri)
        {
            Text = "GridComHost";
            Width = 640;
            Height = 480;
            grid.Dock = DockStyle.Fill;
            grid.EndPointUri = endPointUri;
            // Both handlers only write to the console, so a run started from a console shows which
            // events the control raised and in what order.
            grid.IsCompleted += delegate(object source, string respStr, bool isComplete, string errMess)
            {
                Console.WriteLine("IsCompleted(" + source + ", " + respStr + ", " + isComplete + ", " + errMess + ")");
            };
            grid.ReceivedData += delegate(object source, ComEventArgs e)
            {
                Console.WriteLine("ReceivedData(" + e.ReceivedType + ", " + e.ErrorMessage + ")");
            };

            FlowLayoutPanel panel = new FlowLayoutPanel();
            panel.Dock = DockStyle.Bottom;
            panel.Height = 30;
            // txtTo stays empty, and both boxes are passed on exactly as typed.
            txtFrom.Text = "181500";
            Button refresh = new Button();
            refresh.Text = "GridRefresh";
            refresh.Click += delegate
            {
                // The three properties are set from the boxes' current text on each click, before
                // GridRefresh is called, so each refresh uses what is typed now.
                grid.Method = "ReturnResult";
                grid.ParamFrom = txtFrom.Text;
                grid.ParamTo = txtTo.Text;
                grid.GridRefresh();
            };
            Button file = new Button();
            file.Text = "StoreFile";
            // The form is passed as the sender, and the last argument is an empty file path.
            file.Click += delegate { grid.StoreFileComAsyn(this, "ReturnResult", txtFrom.Text, txtTo.Text, ""); };
            panel.Controls.AddRange(new Control[] { txtFrom, txtTo, refresh, file });

            // The grid is added first on purpose: docking lays out the later-added panel along the
            // bottom, and then the grid fills the space that is left. Added the other way round,
            // the grid would cover the panel.
            Controls.Add(grid);
            Controls.Add(panel);
        }

        /// <summary>
        /// Windows Forms, and any COM controls it hosts, need a single-threaded apartment on the UI
        /// thread.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            Application.Run(new HostForm(args.Length > 0 ? args[0] : "net.tcp://localhost:8081/wcfvfpwstcp"));
        }
    }
}
