/*
 * Drives ServerTCP and IniFile directly, without the form. A dropped client must be freed by a
 * failing send so that a new client can connect. IniFile must read, default and rewrite sections
 * as the asserted file text shows.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace rfDisplayF120xx.Tests
{
    public class ServerTCPAndIniFileTests
    {
        [Fact]
        public void ServerTCP_FailedWriteFreesTheLinkForTheNextClient()
        {
            ServerTCP server = new ServerTCP(6002);
            try
            {
                // The client closes at once; the server only learns of it when a send fails, so
                // the loop keeps sending, up to 100 tries 20 ms apart, until the link reads as
                // free.
                new TcpClient("127.0.0.1", 6002).Close();
                for (int i = 0; i < 100 && !server.isClientConnected(); i++) Thread.Sleep(20);
                for (int i = 0; i < 100 && server.isClientConnected(); i++)
                {
                    server.Send("F120XX\n");
                    Thread.Sleep(20);
                }
                Assert.False(server.isClientConnected());

                TcpClient next = new TcpClient("127.0.0.1", 6002);
                for (int i = 0; i < 100 && !server.isClientConnected(); i++) Thread.Sleep(20);
                server.Send("F120XX\n");
                Assert.Equal("F120XX", new StreamReader(next.GetStream()).ReadLine());
                next.Close();
            }
            finally
            {
                // Stop in finally releases port 6002 even when an assertion fails.
                server.Stop();
            }
        }

        [Fact]
        public void IniFile_MissingNotANumberAndWrite()
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "test.ini");
            File.Delete(path);
            // The name "test" maps to test.ini in the base directory, the path this test deletes
            // and writes.
            IniFile ini = new IniFile("test");
            Assert.Equal("", ini.Read("Speed", "rfDisplay"));
            // A missing key reads as "" and, through ReadInt, as -1; the non-numeric "x" also
            // gives -1, and Port under [other] is never read.
            Assert.Equal(-1, ini.ReadInt("Port", "rfDisplay"));

            File.WriteAllText(path, "[other]\nPort=1\n[rfDisplay]\nPort=x\nLed10=5\n");
            Assert.Equal(-1, ini.ReadInt("Port", "rfDisplay"));
            // Led10 in the file must not answer for Led1.
            Assert.Equal("", ini.Read("Led1", "rfDisplay"));

            ini.Write("Port", "6000", "rfDisplay");
            ini.Write("Led1", "7", "rfDisplay");
            ini.Write("Speed", "MPH", "new");
            // Expected: an existing key changes in place, a new key goes to the end of its
            // section, and a new section goes to the end of the file; \r is stripped so either
            // line ending passes.
            Assert.Equal("[other]\nPort=1\n[rfDisplay]\nPort=6000\nLed10=5\nLed1=7\n[new]\nSpeed=MPH\n",
                File.ReadAllText(path).Replace("\r", ""));
            File.Delete(path);
        }
    }
}
