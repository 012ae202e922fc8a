// Stand-in for the host program that starts MountProc: listens on 127.0.0.1:PORT, shows a plain window
// for the strip to mount on and starts MountProc.exe with PORT; each line typed on standard input goes
// to the strip as a one-byte message, and each byte from the strip is printed on a line of its own.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;

namespace Host
{
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            var mainWindow = new Form { Text = "Host", Width = 640, Height = 400 };
            byte[] mount = new byte[5];
            mount[0] = 1;
            BitConverter.GetBytes(mainWindow.Handle.ToInt32()).CopyTo(mount, 1);
            Process.Start(new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MountProc.exe"), args[0]) { UseShellExecute = false });

            new Thread(() =>
            {
                Socket strip = listener.AcceptSocket();
                strip.Send(mount);
                new Thread(() =>
                {
                    byte[] buff = new byte[200];
                    int n;
                    while ((n = strip.Receive(buff)) > 0)
                    {
                        for (int i = 0; i < n; i++)
                        {
                            Console.WriteLine(buff[i]);
                        }
                    }
                }) { IsBackground = true }.Start();

                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    byte message = byte.Parse(line);
                    strip.Send(new byte[] { message });
                    if (message == 255)
                    {
                        Environment.Exit(0);
                    }
                }
            }) { IsBackground = true }.Start();

            Application.Run(mainWindow);
        }
    }
}
