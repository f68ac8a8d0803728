using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Windows.Forms;
using WcfVfpService;
using Xunit;

namespace NetComGrid.Tests
{
    /// <summary>
    /// The service stand-in on a free localhost port, for the tests of one class
    /// </summary>
    public class ServiceFixture : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so the address is fixed before Open
        /// binds to it.
        /// </summary>
        public readonly string EndPointUri = "net.tcp://localhost:" + WcfVfpClientTests.FreePort() + "/wcfvfpwstcp";
        private readonly ServiceHost host;

        public ServiceFixture()
        {
            host = OrdersService.Open(EndPointUri, Path.GetTempPath());
        }

        public void Dispose()
        {
            host.Close();
        }
    }

    /// <summary>
    /// The control on a form, joined as a COM host joins it: EndPointUri set, events handled
    /// </summary>
    public class GridComTests : IClassFixture<ServiceFixture>, IDisposable
    {
        private readonly Form form = new Form();
        private readonly GridCom grid = new GridCom();
        private readonly List<string> events = new List<string>();
        private object completedSource;
        private string completedResp;

        public GridComTests(ServiceFixture service)
        {
            // The control is placed on a form that is then shown, so it exists as a real window,
            // as it would inside a host.
            form.Controls.Add(grid);
            grid.EndPointUri = service.EndPointUri;
            grid.ReceivedData += delegate(object source, ComWfcVfpClient.ComEventArgs e)
            {
                events.Add("ReceivedData " + e.ReceivedType);
            };
            grid.IsCompleted += delegate(object source, string respStr, bool isComplete, string errMess)
            {
                completedSource = source;
                completedResp = respStr;
                // A success with an empty message records "IsCompleted True " with a trailing
                // space, which is why the expected strings end in a space.
                events.Add("IsCompleted " + isComplete + " " + errMess);
            };
            form.Show();
        }

        public void Dispose()
        {
            form.Dispose();
        }

        private void WaitForIsCompleted()
        {
            // Application.DoEvents processes this thread's pending messages. If IsCompleted has
            // not fired within 30 seconds, the NotNull assertion fails.
            DateTime deadline = DateTime.Now.AddSeconds(30);
            while (completedSource == null && DateTime.Now < deadline)
                Application.DoEvents();
            Assert.NotNull(completedSource);
        }

        private string[] GridOrderids()
        {
            List<string> ids = new List<string>();
            foreach (DataGridViewRow row in grid.DataGridC.Rows)
                if (!row.IsNewRow)
                    ids.Add(row.Cells["Orderid"].Value.ToString());
            return ids.ToArray();
        }

        [Theory]
        [InlineData("btnService", "D")]
        [InlineData("btnTable", "T")]
        public void ServiceButtonFillsGridWithOrdersFromOrderIdFrom(string button, string receivedType)
        {
            ((Button)grid.Controls[button]).PerformClick();

            WaitForIsCompleted();
            Assert.Same(grid, completedSource);
            Assert.Equal(new[] { "ReceivedData " + receivedType, "IsCompleted True " }, events.ToArray());
            Assert.Equal(new[] { "181500", "181505", "181512", "181520" }, GridOrderids());
        }

        [Fact]
        public void GridRefreshShowsTheRangeTheHostSet()
        {
            grid.Method = "ReturnResult";
            grid.ParamFrom = "181495";
            grid.ParamTo = "181505";
            grid.GridRefresh();

            WaitForIsCompleted();
            Assert.Equal(new[] { "ReceivedData C", "IsCompleted True " }, events.ToArray());
            Assert.Equal(new[] { "181495", "181500", "181505" }, GridOrderids());
        }

        [Fact]
        public void StoreFileComAsynAnswersTheSenderWithTheStoredFile()
        {
            grid.StoreFileComAsyn(form, "ReturnResult", "181500", "181505", "");

            WaitForIsCompleted();
            Assert.Same(form, completedSource);
            Assert.True(File.Exists(completedResp), completedResp);
        }

        [Theory]
        [InlineData(1, "181505")]
        [InlineData(4, "")]
        public void CellClickAnswersTheRowsOrderidAndIndex(int row, string orderid)
        {
            ((Button)grid.Controls["btnService"]).PerformClick();
            WaitForIsCompleted();
            events.Clear();

            // CurrentCell is set first so the grid's selection matches the clicked row, as a real
            // click would leave it. For example, row 1 holds 181505, the second of the four orders
            // loaded. Row 4 is the new-row placeholder, so it answers an empty Orderid, and the
            // row index arrives as errMess.
            grid.DataGridC.CurrentCell = grid.DataGridC.Rows[row].Cells[0];
            grid.dataGridView1_CellContentClick(grid.DataGridC, new DataGridViewCellEventArgs(0, row));

            Assert.Equal(orderid, completedResp);
            Assert.Equal(new[] { "IsCompleted True " + row }, events.ToArray());
        }

        [Fact]
        public void FailureFromAnEndPointUriSetLaterRaisesIsCompletedWithItsMessage()
        {
            ((Button)grid.Controls["btnService"]).PerformClick();
            WaitForIsCompleted();
            events.Clear();
            // completedSource is cleared so the next wait lasts until the second reply, instead of
            // returning at once on the first.
            completedSource = null;
            // The failure also shows a message box; this closes it.
            Timer closeMessageBox = new Timer();
            // This is the Windows Forms timer, so it ticks on the UI thread during DoEvents.
            // ToList copies OpenForms first, because closing a form changes that collection while
            // it is being enumerated.
            closeMessageBox.Tick += delegate
            {
                foreach (Form open in Application.OpenForms.Cast<Form>().ToList())
                    if (open != form)
                        open.Close();
            };
            closeMessageBox.Start();

            // A fresh free port has nothing listening on it, so the call fails.
            grid.EndPointUri = "net.tcp://localhost:" + WcfVfpClientTests.FreePort() + "/wcfvfpwstcp";
            grid.Method = "ReturnResult";
            grid.ParamFrom = "181500";
            grid.GridRefresh();

            WaitForIsCompleted();
            closeMessageBox.Dispose();
            Assert.Same(grid, completedSource);
            // Two events are expected: ReceivedData first, then IsCompleted False. The second
            // assertion requires the failure message to be non-empty.
            Assert.Equal(2, events.Count);
            Assert.StartsWith("IsCompleted False ", events[1]);
            Assert.NotEqual("IsCompleted False ", events[1]);
        }
    }
}
