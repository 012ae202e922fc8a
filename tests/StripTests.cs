/*
 * Drives the built MountProc.exe as its host would, under Mono and an X server. Host listens on a
 * free loopback port, starts the process with that port and accepts its single connection. Tests
 * then send byte messages on that socket and check the bytes sent back, the window placement read
 * through xwininfo and xdotool, and CPU time from /proc. Each test holds a Host in a using block,
 * so Dispose kills a process still running and closes the socket.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace MountProc.Tests
{
    // Plays the host: listens on a free loopback port and starts the built MountProc.exe with it.
    class Host : IDisposable
    {
        public readonly Process Strip;
        public readonly Socket Link;

        public Host()
        {
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint on
            // the next line.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // The listener is started before the process, so its connect attempt is not refused.
            Strip = StartStrip(((IPEndPoint)listener.LocalEndpoint).Port);
            var accept = listener.AcceptSocketAsync();
            // The 30 s bound makes a missing connection fail the test instead of hanging it.
            Assert.True(accept.Wait(30000), "the strip did not connect");
            Link = accept.Result;
            listener.Stop();
        }

        public static Process StartStrip(int port)
        {
            return Process.Start(new ProcessStartInfo("mono", System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MountProc.exe") + " " + port) { UseShellExecute = false });
        }

        // Each send gets time to be taken before the test goes on.
        public void Send(params byte[] message)
        {
            Link.Send(message);
            Thread.Sleep(500);
        }

        public void SendMainWindow(int handle, params byte[] next)
        {
            // Sends 1, then the handle as four BitConverter bytes in machine order, then the next
            // bytes, all in one send. For example, handle 0x1234 with next {11} is 1, 0x34, 0x12,
            // 0, 0, 11 on a little-endian machine.
            Send(new byte[] { 1 }.Concat(BitConverter.GetBytes(handle)).Concat(next).ToArray());
        }

        public bool Receives(byte expected, int ms)
        {
            var buff = new byte[100];
            var end = DateTime.Now.AddMilliseconds(ms);
            while (DateTime.Now < end)
            {
                // Poll waits 10 ms at most, given in microseconds. It also reports readable after
                // the peer closes, and Receive then returns 0, so IndexOf scans nothing. Only the
                // bytes of the current read are searched.
                if (Link.Poll(10000, SelectMode.SelectRead) && Array.IndexOf(buff, expected, 0, Link.Receive(buff)) >= 0)
                {
                    return true;
                }
            }
            return false;
        }

        public void Dispose()
        {
            // Kill throws on a process that has already exited, for example after EndsOn255.
            if (!Strip.HasExited)
            {
                Strip.Kill();
                Strip.WaitForExit();
            }
            Link.Close();
        }

        // The strip's processor time in clock ticks (user and system), as /proc has it.
        public long CpuTicks()
        {
            // Splitting after the closing parenthesis skips the command name. The leading space
            // leaves index 0 empty, so 12 and 13 are utime and stime.
            string[] stat = System.IO.File.ReadAllText("/proc/" + Strip.Id + "/stat").Split(')')[1].Split(' ');
            return long.Parse(stat[12]) + long.Parse(stat[13]);
        }

        public static string Run(string file, string args)
        {
            var p = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true });
            // Output is read to the end before WaitForExit, so a full pipe cannot block the child.
            string output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return output;
        }

        public static int RootWindow()
        {
            // Takes the first hex id in the xwininfo output and parses it in base 16.
            return Convert.ToInt32(Regex.Match(Run("xwininfo", "-root"), "0x[0-9a-f]+").Value, 16);
        }

        // Clicks at (x, 10) inside the strip's window, as the X server places it, waiting 10 s at most.
        public static void ClickStrip(int x)
        {
            // --sync waits for the window, %1 is the first window found, and x and 10 are relative
            // to that window.
            Run("timeout", "10 xdotool search --sync --onlyvisible --name ^TMountForm$ mousemove --window %1 " + x + " 10 click 1");
        }

        public static int Field(string text, string name)
        {
            // Returns the first integer, possibly negative, that follows the name and whitespace.
            return int.Parse(Regex.Match(text, name + @"\s+(-?\d+)").Groups[1].Value);
        }

        // The strip's top-level window stands 170 px plus the form's width in from the main window's
        // right edge, 2 px below its top and directly above it, as the X server has them.
        public static void AssertMounted(string main, string strip)
        {
            string m = Run("xwininfo", "-id " + main), s = Run("xwininfo", "-all -id " + strip);
            int formWidth = Field(s, @"\(\)"); // the form's own window, the top-level's child
            // For example, a main window at X 100 and 300 wide with a form 100 wide puts the strip
            // at 100 + 300 - 170 - 100 = 130.
            Assert.Equal(Field(m, "upper-left X:") + Field(m, "Width:") - 170 - formWidth, Field(s, "upper-left X:"));
            Assert.Equal(Field(m, "upper-left Y:") + 2, Field(s, "upper-left Y:"));
            string[] stack = Run("xwininfo", "-root -children").Split('\n'); // top-most first
            // xdotool ids are decimal, while xwininfo lists hex ids, so each id is converted
            // before its line is searched.
            Func<string, int> place = id => Array.FindIndex(stack, l => l.Trim().StartsWith("0x" + int.Parse(id).ToString("x") + " "));
            Assert.Equal(place(main) - 1, place(strip));
        }
    }

    public class StripTests
    {
        [Fact]
        public void StartConnectsOrEndsWhenRefused()
        {
            using (new Host())
            {
            }
            // Opening and stopping a listener yields a port with nothing listening, so the strip's
            // connection is refused.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var strip = Host.StartStrip(port);
            Assert.True(strip.WaitForExit(30000));
            Assert.Equal(0, strip.ExitCode);
        }

        [Fact]
        public void MountsOnMainWindowAndFollowsIt()
        {
            // A borderless 300x200 xmessage at (100, 100) serves as the main window.
            var main = Process.Start("xmessage", "-bw 0 -geometry 300x200+100+100 main");
            try
            {
                string mainId = Host.Run("xdotool", "search --sync --class Xmessage").Trim();
                using (var host = new Host())
                {
                    Thread.Sleep(2000);
                    // Without a mount message, no strip window is visible even after 2 s.
                    Assert.Equal("", Host.Run("xdotool", "search --onlyvisible --name ^TMountForm$"));
                    host.SendMainWindow(int.Parse(mainId));
                    string strip = Host.Run("xdotool", "search --sync --onlyvisible --name ^TMountForm$").Trim();
                    Host.AssertMounted(mainId, strip);
                    // Moving and focusing the main window must carry the strip along, as the
                    // second placement check shows.
                    Host.Run("xdotool", "windowmove " + mainId + " 500 300");
                    Host.Run("xdotool", "windowfocus " + mainId);
                    Thread.Sleep(500);
                    Host.AssertMounted(mainId, strip);
                    Assert.Equal(mainId, Host.Run("xdotool", "getwindowfocus -f").Trim()); // the strip takes no focus
                }
            }
            finally
            {
                main.Kill();
                main.WaitForExit();
            }
        }

        [Theory]
        [InlineData(11, 10, 40)]
        [InlineData(21, 20, 125)]
        public void ButtonSendsOnlyWhenEnabled(byte enable, byte disable, int x)
        {
            int root = Host.RootWindow();
            using (var host = new Host())
            {
                // The root window stands in as the main window here.
                host.SendMainWindow(root, enable); // both messages in one read
                Host.ClickStrip(x);
                Assert.True(host.Receives(enable, 5000));

                // The test expects a new mount message without the enable byte to leave the button
                // sending nothing.
                host.SendMainWindow(root);
                Host.ClickStrip(x);
                Assert.False(host.Receives(enable, 1500));

                // Enable followed by disable in separate sends must also leave the click without
                // effect.
                host.Send(enable);
                host.Send(disable);
                Host.ClickStrip(x);
                Assert.False(host.Receives(enable, 1500));
            }
        }

        // When the host closes or resets the connection, the strip neither spins nor dies, even on a click.
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void StaysIdleWhenHostGoes(bool reset)
        {
            int root = Host.RootWindow();
            using (var host = new Host())
            {
                host.SendMainWindow(root, 11);
                // Linger on with 0 s makes Close reset the connection, while linger off closes it
                // normally.
                host.Link.LingerState = new LingerOption(reset, 0);
                host.Link.Close();
                Thread.Sleep(500);
                Host.ClickStrip(40);
                Host.ClickStrip(40);
                long ticks = host.CpuTicks();
                Thread.Sleep(2000);
                Assert.False(host.Strip.HasExited);
                Assert.True(host.CpuTicks() - ticks < 100); // under 1 s of 2
            }
        }

        [Fact]
        public void HeartbeatEachMinute()
        {
            using (var host = new Host())
            {
                // The strip must send byte 1 within 61 s, with no message from the host before it.
                Assert.True(host.Receives(1, 61000));
            }
        }

        [Fact]
        public void EndsOn255()
        {
            using (var host = new Host())
            {
                host.Send(255);
                // Byte 255 must end the process with exit code 0, so Dispose only closes the
                // socket.
                Assert.True(host.Strip.WaitForExit(10000));
                Assert.Equal(0, host.Strip.ExitCode);
            }
        }
    }
}
