using System;
using System.Collections;
using System.Data;

namespace ComWfcVfpClient
{
    /// <summary>
    /// One reply of the service: ReceivedType tells which payload is filled, "D" the DataSet,
    /// "T" its first table, "C" that table's rows as a list, "F" the stored file's path.
    /// ErrorMessage is empty on success.
    /// </summary>
    public class ComEventArgs : EventArgs
    {
        private string _receivedType;
        private DataSet _receivedDataSet;
        private DataTable _receivedDataTable;
        private IList _receivedCollection;
        private string _receivedString;
        private object _receivedState;
        private string _errorMessage = "";

        public string ReceivedType
        {
            get { return _receivedType; }
            set { _receivedType = value; }
        }

        public DataSet ReceivedDataSet
        {
            get { return _receivedDataSet; }
            set { _receivedDataSet = value; }
        }

        public DataTable ReceivedDataTable
        {
            get { return _receivedDataTable; }
            set { _receivedDataTable = value; }
        }

        public IList ReceivedCollection
        {
            get { return _receivedCollection; }
            set { _receivedCollection = value; }
        }

        public string ReceivedString
        {
            get { return _receivedString; }
            set { _receivedString = value; }
        }

        /// <summary>
        /// The sender passed in with the request
        /// </summary>
        public object ReceivedState
        {
            get { return _receivedState; }
            set { _receivedState = value; }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set { _errorMessage = value; }
        }
    }
}
