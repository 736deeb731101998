// Stand-in for Microsoft SQL Server, for this project's development and tests only: it speaks the part of TDS
// that Mono's System.Data.SqlClient uses, and MariaDB does all the work. This file: the listener on 127.0.0.1:1433,
// one thread and one MariaDB connection for each client.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace SqlServerStandIn
{
    static class Program
    {
        static void Main(string[] args)
        {
            string connectionString = Environment.GetEnvironmentVariable("STANDIN_MARIADB")
                ?? "Server=/run/mysqld/mysqld.sock;Protocol=Unix;User=root;Pooling=false;" +
                   "AllowUserVariables=true;GuidFormat=None;ConvertZeroDateTime=true";
            var listener = new TcpListener(IPAddress.Loopback, 1433);
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:1433; MariaDB does the work.");
            while (true)
            {
                var client = listener.AcceptTcpClient();
                client.NoDelay = true;
                new Thread(() =>
                {
                    try { new Session(client, connectionString).Run(); }
                    catch (System.IO.IOException e) { Console.WriteLine("Client connection lost: " + e.Message); }
                    catch (Exception e) { Console.WriteLine("Connection ended: " + e); }
                }) { IsBackground = true }.Start();
            }
        }
    }
}
