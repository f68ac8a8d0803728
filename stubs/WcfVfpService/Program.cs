// Stand-in for the control's WCF service, which runs VfpServerO's procedures against FoxPro
// tables on a Windows file server. This one answers the procedure "ReturnResult" from
// orders.csv beside it, over net.tcp on this machine.
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.ServiceModel;
using ComWfcVfpClient;

namespace WcfVfpService
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, IncludeExceptionDetailInFaults = true)]
    public class OrdersService : IWcfVfpService
    {
        private readonly string outputFolder;

        public OrdersService(string outputFolder)
        {
            this.outputFolder = outputFolder;
        }

        /// <summary>
        /// Host the service at address, storing files in outputFolder
        /// </summary>
        public static ServiceHost Open(string address, string outputFolder)
        {
            ServiceHost host = new ServiceHost(new OrdersService(outputFolder));
            host.AddServiceEndpoint(typeof(IWcfVfpService), new NetTcpBinding(), address);
            host.Open();
            return host;
        }

        public static void Main(string[] args)
        {
            string address = args.Length > 0 ? args[0] : "net.tcp://localhost:8081/wcfvfpwstcp";
            ServiceHost host = Open(address, args.Length > 1 ? args[1] : Path.GetTempPath());
            Console.WriteLine("WcfVfpService stand-in listening at " + address);
            while (Console.In.ReadLine() != null)
            {
            }
            host.Close();
        }

        public DataSet StoreDataSet(string MethodName, string RequestParameter1, string RequestParameter2)
        {
            DataSet ds = new DataSet();
            ds.Tables.Add(ReturnResult(MethodName, RequestParameter1, RequestParameter2));
            return ds;
        }

        public string StoreFile(string MethodName, string RequestParameter1, string RequestParameter2, string RetString)
        {
            DataTable orders = ReturnResult(MethodName, RequestParameter1, RequestParameter2);
            string path = Path.Combine(outputFolder, "Orders_" + RequestParameter1 + "_" + RequestParameter2 + ".xml");
            orders.WriteXml(path, XmlWriteMode.WriteSchema);
            return RetString != string.Empty ? Path.GetFileName(path) : path;
        }

        /// <summary>
        /// The orders from Orderid from on, up to to when to is not empty
        /// </summary>
        private static DataTable ReturnResult(string MethodName, string from, string to)
        {
            if (MethodName != "ReturnResult")
                throw new ArgumentException("Unknown procedure " + MethodName);
            int first = ParseOrderid(from);
            int last = string.IsNullOrEmpty(to) ? int.MaxValue : ParseOrderid(to);

            DataTable orders = new DataTable("Orders");
            orders.Columns.Add("Orderid", typeof(int));
            orders.Columns.Add("Customer", typeof(string));
            orders.Columns.Add("Orderdate", typeof(DateTime));
            orders.Columns.Add("Amount", typeof(decimal));
            string data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "orders.csv");
            foreach (string line in File.ReadAllLines(data))
            {
                string[] f = line.Split(',');
                int id;
                if (int.TryParse(f[0], out id) && id >= first && id <= last)
                    orders.Rows.Add(id, f[1], DateTime.Parse(f[2], CultureInfo.InvariantCulture),
                        decimal.Parse(f[3], CultureInfo.InvariantCulture));
            }
            return orders;
        }

        private static int ParseOrderid(string value)
        {
            int id;
            if (!int.TryParse(value, out id))
                throw new ArgumentException("Orderid " + value + " is not a whole number");
            return id;
        }
    }
}
