/*
 * SendRemoteAccessInfo takes a coordinator serial and a user ID and gets the local computer's IP
 * address from InternetConnectionMethods.
 */
using ClassDefinitions;
using System.Windows.Forms;
using System.Data.SqlClient;
using ZalriViaIOMethods;
using ZalriViaStringMethods;



namespace ZalriVia.DatabaseOperationsZalriViaCloud
{
    public class RemoteAccessOperations
    {
        public static void SendRemoteAccessInfo(long coordinatorSerial, long userID)
        {
            string localIp = InternetConnectionMethods.GetIPAdressOfLocalComputer();
        }

    }
}
