using System;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace rfDisplayF120xx
{
    // TCP server for the display device: one client at a time.
    public class ServerTCP
    {
        private TcpListener listener;
        private TcpClient client;

        public ServerTCP(int port)
        {
            // All interfaces: the display connects over the network
            listener = new TcpListener(IPAddress.Any, port);
            listener.Start();
            listener.BeginAcceptTcpClient(Accept, null);
        } // END : ServerTCP()

        private void Accept(IAsyncResult result)
        {
            try
            {
                client = listener.EndAcceptTcpClient(result);
            }
            catch (Exception)
            {
                // The listener was stopped
            }
        } // END : Accept()

        public bool isClientConnected()
        {
            return client != null;
        } // END : isClientConnected()

        public void Send(string text)
        {
            try
            {
                byte[] data = Encoding.ASCII.GetBytes(text);
                client.GetStream().Write(data, 0, data.Length);
            }
            catch (Exception)
            {
                // A failed write is a disconnect: free the link for the next client
                client.Close();
                client = null;
                listener.BeginAcceptTcpClient(Accept, null);
            }
        } // END : Send()

        public void Stop()
        {
            listener.Stop();
            if (client != null) client.Close();
        } // END : Stop()
    } // END : class ServerTCP
} // END : namespace
