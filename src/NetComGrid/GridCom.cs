/*
 * A Windows Forms user control, registered for COM as an ActiveX control, that requests rows from
 * a service and shows them in a grid. Asynchronous requests go through one lazily created
 * WcfVfpClient, and the Local button calls VfpServerO synchronously instead. Replies reach
 * CollGrid, which moves to the UI thread, raises ReceivedData and lets DoOutput bind the grid and
 * raise IsCompleted. lblTime is shared state: each request writes its start time there and the
 * reply path parses it back. Grid clicks also report through IsCompleted.
 */
using System;
using System.Text;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Data;
using System.Reflection;

using ComWfcVfpClient;

using System.Data.OleDb;

namespace NetComGrid
{
    [ComSourceInterfaces(typeof(GridCom.ComEvents))]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("NetComGrid.GridCom")]
    [ComVisible(true)]
    [Guid(GridCom.ClassId)]
    public class GridCom : UserControl
    {
        /// <summary>
        /// Created on first use by GetClient and then kept. CallData and the button handlers use it
        /// directly, so each path calls GetClient first.
        /// </summary>
        private WcfVfpClient wcfClient = null;

        /// <summary>
        /// COM hosts create the control by this CLSID, and RegisterClass receives its registry key.
        /// InterfaceId names the ComEvents source interface, so changing either gives the control a
        /// new COM identity.
        /// </summary>
        public const string ClassId = "3DDAD93A-3D6F-4084-B7E1-C63FA009B0A7";
        public const string InterfaceId = "37D5B6A3-84A9-4dd4-9C22-FF5CFE886B37";

        /// <summary>
        /// COM clients get GridCom's events through this interface, matched by name, so each
        /// signature here must stay in step with its delegate.
        /// </summary>
        [Guid(InterfaceId)]
        public interface ComEvents
        {
            [DispId(1)]
            void ReceivedData(object source, ComWfcVfpClient.ComEventArgs e);
            [DispId(2)]
            void IsCompleted(object source, string respStr, bool isComplete, string errMess);
        }
        public delegate void FormEventHandler(object source, string respStr, bool isComplete, string errMess);

        /// <summary>
        /// Within this class, isComplete is false only on DoOutput's error branch.
        /// </summary>
        private FormEventHandler _IsCompleted;
        public event FormEventHandler IsCompleted
        {
            add { _IsCompleted += value; }
            remove { _IsCompleted -= value; }
        }

        public void OnIsCompleted(object source, string respStr, bool isComplete, string errMess)
        {
            if (_IsCompleted != null)
                _IsCompleted(source, respStr, isComplete, errMess);
        }

        private string _retOrderId;

        public DataGridView DataGridC
        {
            get { return dataGridView1; }
            set { dataGridView1 = value; }
        }

        /// <summary>
        /// The Orderid of the last clicked row, null until a click. DoOutput sends it as respStr
        /// after binding grid results.
        /// </summary>
        public string RetOrderId
        {
            get { return _retOrderId; }
            set { _retOrderId = value; }
        }
        public string EndPointUri
        {
            get { return _endPointUri; }
            // Keeps the field, the text box that GetClient reads at creation and any existing
            // client in step, so the endpoint applies either way.
            set
            {
                _endPointUri = value;
                txtEndPointUri.Text = value;
                if (wcfClient != null)
                    wcfClient.EndPointUri = value;
            }
        }
        
        public string Method
        {
            get { return _method; }
            set { _method = value; }
        }

        /// <summary>
        /// The getter reloads from txtOrderIdFrom on every read, so a set value lasts only until
        /// the next read. GridRefresh reads the field directly.
        /// </summary>
        public string ParamFrom
        {
            get
            {
                _paramFrom = txtOrderIdFrom.Text; 
                return _paramFrom;
            }
            set { _paramFrom = value; }
        }

        public string ParamTo
        {
            get { return _paramTo; }
            set { _paramTo = value; }
        }

        /// <summary>
        /// The client is created only once. The endpoint is read from txtEndPointUri at that point,
        /// so editing the box afterwards has no effect on the existing client; setting EndPointUri has.
        /// </summary>
        private ComWfcVfpClient.WcfVfpClient GetClient()
        {
            if (wcfClient == null)
            {
                wcfClient = new WcfVfpClient();
                wcfClient.ReceivedData +=
                    new WcfVfpClient.GridEventHandler(CollGrid);
                wcfClient.EndPointUri = txtEndPointUri.Text;
            }
            return wcfClient;
        }

        /// <summary>
        /// Sends the request held in _method, _paramFrom and _paramTo. Failures are shown in a
        /// message box, not thrown.
        /// </summary>
        public void GridRefresh()
        {
            GetClient();
            try
            {
                CallData(this, _method, _paramFrom, _paramTo);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        private void CallData(object sender, string MethodName, string paramFrom, string paramTo)
        {
            try
            {
                // CollGrid parses this text back with Convert.ToDateTime, so lblTime must still
                // hold the start time when the reply arrives.
                this.lblTime.Text = DateTime.Now.ToString();
                wcfClient.StoreResultComAsyn(sender, MethodName, paramFrom, paramTo);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        private ComEventArgs ea;

        public delegate void ReceivedDataHandler(object source, ComEventArgs e);

        /// <summary>
        /// Raised on the UI thread for every reply, before it is shown (ComEvents.ReceivedData)
        /// </summary>
        public event ReceivedDataHandler ReceivedData;

        /// <summary>
        /// Elapsed time is taken before the hop to the UI thread. With a start of 10:00:00 and a
        /// reply at 10:00:03, dif is 00:00:03, which DoOutput shows.
        /// </summary>
        private void CollGrid(object sender, System.EventArgs e)
        {
            // The client's handler is typed as EventArgs. The cast throws for any payload other
            // than ComEventArgs.
            ComEventArgs args = (ComEventArgs)e;

            DateTime t1 = Convert.ToDateTime(lblTime.Text);
            DateTime t2 = DateTime.Now;
            TimeSpan dif = t2.Subtract(t1);

            System.Windows.Forms.MethodInvoker mi =
                new MethodInvoker(delegate
                {
                    // DoOutput reads the shared ea field instead of a parameter. ReceivedData
                    // subscribers see the reply before the grid changes.
                    ea = args;
                    if (ReceivedData != null)
                        ReceivedData(this, ea);
                    DoOutput(dif);
                });

            // Replies may arrive off the UI thread. Invoke runs the delegate on the grid's thread
            // and waits for it.
            if (dataGridView1.InvokeRequired)
            {
                dataGridView1.Invoke(mi);
            }
            else
            {
                mi();
            }
        }
        
        /// <summary>
        /// Collect grid and test
        /// </summary>
        private void DoOutput(TimeSpan dif)
        {
            // The error path leaves the grid and lblTime unchanged and raises IsCompleted with
            // isComplete false and the message.
            if (ea.ErrorMessage != String.Empty)
            {
                this.lblError.ForeColor = Color.Red;
                this.lblError.Text = ea.ErrorMessage;
                this.OnIsCompleted(ea.ReceivedState, ea.ReceivedString, false, ea.ErrorMessage);
                MessageBox.Show(ea.ErrorMessage);
            }
            else
            {
                this.lblError.ForeColor = Color.Red;
                this.lblError.Text = "";

                // D binds the DataSet's first table, C the collection and T the DataTable, and
                // these three report the last clicked Orderid. F and any other type pass the reply
                // string on without touching the grid, and F uses ReceivedState as the source.
                switch (ea.ReceivedType)
                {
                    case "D":
                        this.dataGridView1.DataSource = ea.ReceivedDataSet.Tables[0];
                        this.OnIsCompleted(this, this._retOrderId, true, "");
                        break;
                    case "C":
                        this.dataGridView1.DataSource = ea.ReceivedCollection;
                        this.OnIsCompleted(this, this._retOrderId, true, "");
                        break;
                    case "T":
                        this.dataGridView1.DataSource = ea.ReceivedDataTable;
                        this.OnIsCompleted(this, this._retOrderId, true, "");
                        break;
                    case "F":
                        this.OnIsCompleted(ea.ReceivedState, ea.ReceivedString, true, ea.ErrorMessage);
                        break;
                    default:
                        this.OnIsCompleted(this, ea.ReceivedString, true, ea.ErrorMessage);
                        break;
                }

                // Replaces the start time with the elapsed span. On the error branch the start
                // time stays.
                this.lblTime.Text = dif.ToString();
            }
        }

        /// <summary>
        /// Calls the same procedure synchronously through a new VfpServerO, bypassing the client
        /// and CollGrid. Neither ReceivedData nor IsCompleted is raised.
        /// </summary>
        private void btnLocal_Click(object sender, EventArgs e)
        {
            VfpServerO cl = new VfpServerO();
            lblTime.Text = DateTime.Now.ToString();
            DataSet ds = cl.StoreDataSet("ReturnResult", txtOrderIdFrom.Text, "");
            // On failure StoreDataSet returns an empty DataSet; its error text is in cl.Merror.
            if (ds.Tables.Count == 0)
            {
                this.lblError.ForeColor = Color.Red;
                this.lblError.Text = cl.Merror;
                MessageBox.Show(cl.Merror);
                return;
            }
            dataGridView1.DataSource = ds.Tables[0];
            DateTime t1 = Convert.ToDateTime(lblTime.Text);
            DateTime t2 = DateTime.Now;
            TimeSpan dif = t2.Subtract(t1);
            lblTime.Text = dif.ToString();
        }

        /// <summary>
        /// Only records the start time and sends the request. The grid changes when the client
        /// calls back into CollGrid.
        /// </summary>
        private void btnService_Click(object sender, EventArgs e)
        {
            lblTime.Text = DateTime.Now.ToString();
            if (wcfClient == null)
            {
                GetClient(); 
            }
            wcfClient.StoreDataSetAsyn(this, "ReturnResult", txtOrderIdFrom.Text, "");
        }

        /// <summary>
        /// Loads the method and order id into the fields GridRefresh reads, leaving _paramTo as it
        /// was.
        /// </summary>
        private void btnCollection_Click(object sender, EventArgs e)
        {
            _paramFrom = txtOrderIdFrom.Text;
            _method = "ReturnResult";
            this.GridRefresh();
        }

        private void btnTable_Click(object sender, EventArgs e)
        {
            lblTime.Text = DateTime.Now.ToString();
            if (wcfClient == null)
            {
                GetClient();
            }
            wcfClient.StoreDataTableAsyn(this, "ReturnResult", txtOrderIdFrom.Text, "");
        }

        /// <summary>
        /// Public counterpart of the buttons for COM callers. It records the start time and ensures
        /// the client exists before calling it.
        /// </summary>
        public void StoreFileComAsyn(object sender, string method, string OrderIdFrom, string orderIdTo, string filePath)
        {
            lblTime.Text = DateTime.Now.ToString();
            if (wcfClient == null)
            {
                GetClient();
            }
            wcfClient.StoreFileComAsyn(sender, method, OrderIdFrom, orderIdTo, filePath);
        }

        /// <summary>
        /// The key arrives with the HKEY_CLASSES_ROOT\ prefix, which Registry.ClassesRoot already
        /// supplies.
        /// </summary>
        [ComRegisterFunction]
        public static void RegisterClass(string key)
        {
            // Strip off HKEY_CLASSES_ROOT\ from the passed key as I don't need it
            StringBuilder sb = new StringBuilder(key);
            sb.Replace(@"HKEY_CLASSES_ROOT\", "");
            // Open the CLSID\{guid} key for write access
            RegistryKey k =
                Registry.ClassesRoot.OpenSubKey(sb.ToString(), true);
            // And create the 'Control' key - this allows it to show up in
            // the ActiveX control container 
            RegistryKey ctrl = k.CreateSubKey("Control");
            ctrl.Close();
            // Next create the CodeBase entry - needed if not string named and GACced.
            RegistryKey inprocServer32 = k.OpenSubKey("InprocServer32", true);
            inprocServer32.SetValue("CodeBase", Assembly.GetExecutingAssembly().CodeBase);
            inprocServer32.Close();
            // Finally close the main key
            k.Close();
        }

        /// <summary>
        /// Removes exactly what RegisterClass added, tolerating either entry being absent.
        /// </summary>
        [ComUnregisterFunction]
        public static void UnregisterClass(string key)
        {
            StringBuilder sb = new StringBuilder(key);
            sb.Replace(@"HKEY_CLASSES_ROOT\", "");
            // Open HKCR\CLSID\{guid} for write access
            RegistryKey k = Registry.ClassesRoot.OpenSubKey(sb.ToString(), true);
            // Delete the 'Control' key, but don't throw an exception if it does not exist
            k.DeleteSubKey("Control", false);
            // Next open up InprocServer32
            RegistryKey inprocServer32 = k.OpenSubKey("InprocServer32", true);
            // And delete the CodeBase value, again not throwing if missing
            inprocServer32.DeleteValue("CodeBase", false);
            inprocServer32.Close();
            // Finally close the main key
            k.Close();

        }
        /// <summary>
        /// errMess carries the clicked row index here, e.g. "2" for the third row, and respStr
        /// carries the Orderid of the current cell's row.
        /// </summary>
        public void dataGridView1_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            // Both click handlers need a column named "Orderid" and a current cell. A null cell
            // value (the new-row line) answers "".
            _retOrderId = Convert.ToString(dataGridView1.Rows[dataGridView1.CurrentCell.RowIndex].Cells["Orderid"].Value);
            OnIsCompleted(this, _retOrderId, true, e.RowIndex.ToString()); 
        }

        private void dataGridView1_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            _retOrderId = Convert.ToString(dataGridView1.Rows[dataGridView1.CurrentCell.RowIndex].Cells["Orderid"].Value);
            OnIsCompleted(this, _retOrderId, true, e.RowIndex.ToString()); 
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public GridCom()
        {
            InitializeComponent();
        }

        //
        // Clean up any resources being used.
        //

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        //
        // NOTE: The following code is required by the Windows Forms Designer
        // It can be modified using the Windows Forms Designer.  
        // Do not modify it using the code editor.
        //

        private System.ComponentModel.IContainer components = null;

        // Required method for Designer support - do not modify
        // the contents of this method with the code editor
        // 
        private void InitializeComponent()
        {
            this.lblTime = new System.Windows.Forms.Label();
            this.dataGridView1 = new System.Windows.Forms.DataGridView();
            this.lblError = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.txtEndPointUri = new System.Windows.Forms.TextBox();
            this.btnLocal = new System.Windows.Forms.Button();
            this.btnService = new System.Windows.Forms.Button();
            this.btnCollection = new System.Windows.Forms.Button();
            this.btnTable = new System.Windows.Forms.Button();
            this.txtOrderIdFrom = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
            this.SuspendLayout();
            // 
            // lblTime
            // 
            this.lblTime.AutoSize = true;
            this.lblTime.Location = new System.Drawing.Point(2, 286);
            this.lblTime.Name = "lblTime";
            this.lblTime.Size = new System.Drawing.Size(74, 13);
            this.lblTime.TabIndex = 6;
            this.lblTime.Text = "Transport time";
            // 
            // dataGridView1
            // 
            this.dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView1.Location = new System.Drawing.Point(3, 50);
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.Size = new System.Drawing.Size(451, 223);
            this.dataGridView1.TabIndex = 5;
            this.dataGridView1.CellDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridView1_CellDoubleClick);
            this.dataGridView1.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridView1_CellContentClick);
            // 
            // lblError
            // 
            this.lblError.AutoSize = true;
            this.lblError.Location = new System.Drawing.Point(118, 286);
            this.lblError.Name = "lblError";
            this.lblError.Size = new System.Drawing.Size(29, 13);
            this.lblError.TabIndex = 7;
            this.lblError.Text = "Error";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(3, 2);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(66, 13);
            this.label1.TabIndex = 8;
            this.label1.Text = "EndPointUri:";
            // 
            // txtEndPointUri
            // 
            this.txtEndPointUri.Location = new System.Drawing.Point(76, 2);
            this.txtEndPointUri.Name = "txtEndPointUri";
            this.txtEndPointUri.Size = new System.Drawing.Size(216, 20);
            this.txtEndPointUri.TabIndex = 9;
            this.txtEndPointUri.Text = "net.tcp://203.0.113.63:8081/wcfvfpwstcp";
            // 
            // btnLocal
            // 
            this.btnLocal.Location = new System.Drawing.Point(297, 20);
            this.btnLocal.Name = "btnLocal";
            this.btnLocal.Size = new System.Drawing.Size(66, 23);
            this.btnLocal.TabIndex = 10;
            this.btnLocal.Text = "Local";
            this.btnLocal.UseVisualStyleBackColor = true;
            this.btnLocal.Click += new System.EventHandler(this.btnLocal_Click);
            // 
            // btnService
            // 
            this.btnService.Location = new System.Drawing.Point(294, -1);
            this.btnService.Name = "btnService";
            this.btnService.Size = new System.Drawing.Size(75, 23);
            this.btnService.TabIndex = 11;
            this.btnService.Text = "DataSet";
            this.btnService.UseVisualStyleBackColor = true;
            this.btnService.Click += new System.EventHandler(this.btnService_Click);
            // 
            // btnCollection
            // 
            this.btnCollection.Location = new System.Drawing.Point(369, 0);
            this.btnCollection.Name = "btnCollection";
            this.btnCollection.Size = new System.Drawing.Size(75, 23);
            this.btnCollection.TabIndex = 12;
            this.btnCollection.Text = "Collection";
            this.btnCollection.UseVisualStyleBackColor = true;
            this.btnCollection.Click += new System.EventHandler(this.btnCollection_Click);
            // 
            // btnTable
            // 
            this.btnTable.Location = new System.Drawing.Point(369, 20);
            this.btnTable.Name = "btnTable";
            this.btnTable.Size = new System.Drawing.Size(75, 23);
            this.btnTable.TabIndex = 14;
            this.btnTable.Text = "Table";
            this.btnTable.UseVisualStyleBackColor = true;
            this.btnTable.Click += new System.EventHandler(this.btnTable_Click);
            // 
            // txtOrderIdFrom
            // 
            this.txtOrderIdFrom.Location = new System.Drawing.Point(107, 24);
            this.txtOrderIdFrom.Name = "txtOrderIdFrom";
            this.txtOrderIdFrom.Size = new System.Drawing.Size(100, 20);
            this.txtOrderIdFrom.TabIndex = 16;
            this.txtOrderIdFrom.Text = "181500";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(4, 25);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(71, 13);
            this.label2.TabIndex = 17;
            this.label2.Text = "OrderIdFrom  ";
            // 
            // GridCom
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.label2);
            this.Controls.Add(this.txtOrderIdFrom);
            this.Controls.Add(this.btnTable);
            this.Controls.Add(this.btnCollection);
            this.Controls.Add(this.btnService);
            this.Controls.Add(this.btnLocal);
            this.Controls.Add(this.txtEndPointUri);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.lblError);
            this.Controls.Add(this.lblTime);
            this.Controls.Add(this.dataGridView1);
            this.Name = "GridCom";
            this.Size = new System.Drawing.Size(464, 343);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private string _method;
        private string _paramFrom;
        private string _paramTo;
        private string _endPointUri;

        private Label lblTime;
        private DataGridView dataGridView1;
        private Label lblError;
        private Label label1;
        public TextBox txtEndPointUri;
        private Button btnLocal;
        private Button btnService;
        private Button btnCollection;
        private Button btnTable;
        private TextBox txtOrderIdFrom;
        private Label label2;
    }
}
