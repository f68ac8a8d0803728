using System.Data;
using System.ServiceModel;

namespace ComWfcVfpClient
{
    /// <summary>
    /// The WCF service's contract: the remote face of VfpServerO, reached over net.tcp
    /// </summary>
    [ServiceContract]
    public interface IWcfVfpService
    {
        [OperationContract]
        DataSet StoreDataSet(string MethodName, string RequestParameter1, string RequestParameter2);

        [OperationContract]
        string StoreFile(string MethodName, string RequestParameter1, string RequestParameter2, string RetString);
    }
}
