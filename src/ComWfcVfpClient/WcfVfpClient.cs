/*
 * Sends one request to the WCF service on a pool thread and reports the outcome through
 * ReceivedData. Each public method picks a type letter and a delegate that fills the matching
 * ComEventArgs field. CallAsyn builds the event args, copies the endpoint, opens a net.tcp channel
 * and runs the delegate. It then raises ReceivedData once, whether the call succeeded or threw.
 * That raise happens on the pool thread, so a handler that touches Windows Forms controls must
 * marshal back to the UI thread itself.
 */
using System;
using System.ServiceModel;
using System.Threading;

namespace ComWfcVfpClient
{
    /// <summary>
    /// Calls the WCF service at EndPointUri on a pool thread. Each call returns at once and
    /// raises ReceivedData once, with the reply or the failure's message.
    /// </summary>
    public class WcfVfpClient
    {
        /// <summary>
        /// Handlers receive a plain EventArgs and must cast it to ComEventArgs to read the reply.
        /// </summary>
        public delegate void GridEventHandler(object sender, EventArgs e);

        public event GridEventHandler ReceivedData;

        private delegate void ServiceCall(IWcfVfpService service, ComEventArgs e);

        private string _endPointUri;

        public string EndPointUri
        {
            get { return _endPointUri; }
            set { _endPointUri = value; }
        }

        public void StoreDataSetAsyn(object sender, string method, string p1, string p2)
        {
            CallAsyn(sender, "D", delegate(IWcfVfpService service, ComEventArgs e)
            {
                e.ReceivedDataSet = service.StoreDataSet(method, p1, p2);
            });
        }

        public void StoreDataTableAsyn(object sender, string method, string p1, string p2)
        {
            CallAsyn(sender, "T", delegate(IWcfVfpService service, ComEventArgs e)
            {
                // Only the first table is used. If the DataSet has no tables, this throws inside
                // the try, and the exception becomes ErrorMessage.
                e.ReceivedDataTable = service.StoreDataSet(method, p1, p2).Tables[0];
            });
        }

        public void StoreResultComAsyn(object sender, string method, string p1, string p2)
        {
            CallAsyn(sender, "C", delegate(IWcfVfpService service, ComEventArgs e)
            {
                // DefaultView is a DataView, which implements IList, so the list's items are
                // DataRowView objects.
                e.ReceivedCollection = service.StoreDataSet(method, p1, p2).Tables[0].DefaultView;
            });
        }

        public void StoreFileComAsyn(object sender, string method, string p1, string p2, string filePath)
        {
            CallAsyn(sender, "F", delegate(IWcfVfpService service, ComEventArgs e)
            {
                e.ReceivedString = service.StoreFile(method, p1, p2, filePath);
            });
        }

        private void CallAsyn(object sender, string receivedType, ServiceCall call)
        {
            ComEventArgs e = new ComEventArgs();
            e.ReceivedType = receivedType;
            e.ReceivedState = sender;
            // The endpoint is captured now, so changing EndPointUri after this call does not
            // affect a call that is already queued.
            string uri = _endPointUri;
            ThreadPool.QueueUserWorkItem(delegate
            {
                ChannelFactory<IWcfVfpService> factory = null;
                try
                {
                    factory = new ChannelFactory<IWcfVfpService>(new NetTcpBinding(), uri);
                    call(factory.CreateChannel(), e);
                    // Close runs only on success. After a failure, Abort releases the factory
                    // without the graceful close, which could itself throw on a faulted channel.
                    factory.Close();
                }
                catch (Exception ex)
                {
                    // Any exception, including a fault from the service, ends up here, and the
                    // payload field for this type stays null.
                    e.ErrorMessage = ex.Message;
                    if (factory != null)
                        factory.Abort();
                }
                // The handler is copied to a local first, so an unsubscribe between the null check
                // and the call cannot leave it null.
                GridEventHandler handler = ReceivedData;
                if (handler != null)
                    handler(this, e);
            });
        }
    }
}
