/*
 * Shows a borderless, always-on-top strip of two buttons over another program's window, controlled
 * by a host process over a local TCP connection on the given port. The constructor connects and
 * starts a background thread that reads command bytes and enables or disables the buttons through
 * Invoke. A 1 ms timer hides the strip until the main window's handle arrives, then keeps the
 * strip pinned to that window and sends a heartbeat byte near the start of each minute. Button
 * clicks send single bytes back to the host, and Magenta as both back colour and transparency key
 * leaves only the buttons visible.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace MountProc
{
    public partial class TMountForm : Form
    {
        /// <summary>
        /// Win32 flag values: SWP_* go to SetWindowPos, and GW_HWNDPREV asks GetWindow for the
        /// window just above in z-order.
        /// </summary>
        public const int SWP_NOSIZE = 0x0001;
        public const int SWP_NOACTIVATE = 0x0010;
        public const int GW_HWNDPREV = 3;

        [DllImport("user32.dll", EntryPoint = "GetWindowRect")]   //取得窗体大小  
        public static extern int GetWindowRect(IntPtr Hwnd, out RECT lpRect);
        
        //位置序结构  
        public struct RECT
        {
            public int Left;
            public int Top;
            public int Right;
            public int Bottom;
        }

        /// <summary>
        /// Bound to the Win32 GetWindow entry point under a different managed name.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "GetWindow")]
        public static extern IntPtr GetNextWindow(IntPtr hwnd, int wFlag);
        [DllImport("user32.dll", EntryPoint = "SetWindowPos")]
        public static extern int SetWindowPos(IntPtr hwnd, int hWndInsertAfter, int x, int y, int cx, int cy, int wFlags);

        /// <summary>
        /// Stays zero until message 1 arrives. The listener thread writes it and the timer reads it
        /// on the UI thread.
        /// </summary>
        IntPtr MainWindow = IntPtr.Zero;
        Socket CommSocket;
        Thread ListenThread;

        public TMountForm(int CommPort)
        {
            InitializeComponent();

            CommSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            // Counts connect attempts. Refusals move n from 1 to 5 with no delay, so a fifth
            // refusal, or any other socket error, ends the process with exit code 0.
            int n = 1;
            while (true)
            {
                try
                {
                    CommSocket.Connect("127.0.0.1", CommPort);
                    ListenThread = new Thread(new ThreadStart(BeginReceive));
                    // As a background thread it does not keep the process alive once the UI exits.
                    ListenThread.IsBackground = true;
                    ListenThread.Start();
                    break;
                }
                catch (SocketException e)
                {
                    if ((e.SocketErrorCode == SocketError.ConnectionRefused) && (n < 5))
                    {
                        n++;
                    }
                    else
                    {
                        System.Environment.Exit(0);
                    }
                }
            }
        }

        public void BeginReceive()
        {
            // Unprocessed bytes stay at the front, and each Receive fills only the free tail after
            // len.
            byte[] buff = new byte[200];
            int len = 0, n;
            while (true)
            {
                // Reads on until the buffer starts with a whole message: five bytes for message 1,
                // one for any other.
                if ((len == 0) || ((buff[0] == 1) && (len < 5)))
                {
                    try
                    {
                        n = CommSocket.Receive(buff, len, buff.Length - len, SocketFlags.None);
                    }
                    catch (SocketException)
                    {
                        break;
                    }
                    if (n == 0)
                    {
                        // The host has closed the connection.
                        break;
                    }
                    len += n;
                    continue;
                }
                // Any other code matches no case and is dropped as a one-byte message below.
                switch (buff[0])
                {
                    case 1: //取得主窗口句柄
                        // Bytes 1 to 4 are read as a 32-bit int in the machine's byte order and
                        // widened to a handle.
                        MainWindow = (IntPtr)BitConverter.ToInt32(buff, 1);
                        AddButtonChange(false);
                        SendButtonChange(false);
                        break;
                    case 10:
                        AddButtonChange(false);
                        break;
                    case 11:
                        AddButtonChange(true);
                        break;
                    case 20:
                        SendButtonChange(false);
                        break;
                    case 21:
                        SendButtonChange(true);
                        break;
                    case 255:
                        // Ends the process at once, so the buffer is never shifted.
                        System.Environment.Exit(0);
                        break;

                }
                // The message taken leaves the buffer; the next one moves to its start.
                n = (buff[0] == 1) ? 5 : 1;
                len -= n;
                Array.Copy(buff, n, buff, 0, len);
            }
            // Once closed, the socket is no longer Connected, so clicks and heartbeats send nothing.
            CommSocket.Close();
        }
        /// <summary>
        /// Lets the setters below pass themselves back to the UI thread through Invoke.
        /// </summary>
        public delegate void TButtonChange(bool Enabled);
        /// <summary>
        /// Called from the listener thread. Invoke blocks that thread until the UI thread has
        /// applied the change.
        /// </summary>
        public void AddButtonChange(bool Enabled)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new TButtonChange(AddButtonChange), Enabled);
                return;
            }
            else
            {
                mf_btn_StopAdd.Enabled = Enabled;
            }
        }

        public void SendButtonChange(bool Enabled)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new TButtonChange(SendButtonChange), Enabled);
                return;
            }
            else
            {
                mf_btn_StopSend.Enabled = Enabled;
            }
        }

        private void TMountForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // User and Task Manager closes are refused. Any other close reason goes ahead.
            if ((e.CloseReason == CloseReason.UserClosing) || (e.CloseReason == CloseReason.TaskManagerClosing))
            {
                e.Cancel = true;
            }
        }

        private void Timer1_Tick(object sender, EventArgs e)
        {
            RECT rect;
            IntPtr NextWindow;
            try
            {
                if (MainWindow != IntPtr.Zero)
                {
                    this.Visible = true;
                    GetWindowRect(MainWindow, out rect);
                    NextWindow = GetNextWindow(MainWindow, GW_HWNDPREV);
                    // Puts the strip 170 px in from the main window's right edge and 2 px below
                    // its top, e.g. Right=1000, Width=165 gives x=665. Inserting after the window
                    // above MainWindow in z-order places the strip directly above it. SWP_NOSIZE
                    // means the zero size is ignored; SWP_NOACTIVATE leaves the focus where it is.
                    SetWindowPos(this.Handle, NextWindow.ToInt32(), rect.Right - 170 - this.Width, rect.Top + 2,
                        0, 0, SWP_NOSIZE | SWP_NOACTIVATE);
                }
                else
                {
                    this.Visible = false;
                }

                // The heartbeat goes out only during the first 100 ms of second 0. Because the
                // timer fires every 1 ms, it can be sent more than once in that window.
                if (DateTime.Now.Second == 0)
                {
                    if ((DateTime.Now.Millisecond < 100) && (CommSocket != null) && CommSocket.Connected)
                    {
                        CommSocket.Send(new byte[] { 1 });
                    }
                }
            }
            catch
            {
                // Any exception, such as a failed Send or a bad window handle, is swallowed so
                // that the next tick simply tries again.
                ;
            }
        }

        private void mf_btn_StopAdd_Click(object sender, EventArgs e)
        {
            if ((CommSocket != null) && CommSocket.Connected)
            {
                // The button stays enabled after a click. Only a later 10 from the host disables
                // it.
                CommSocket.Send(new byte[] { 11 });
            }
        }

        private void mf_btn_StopSend_Click(object sender, EventArgs e)
        {
            if ((CommSocket != null) && CommSocket.Connected)
            {
                // As with StopAdd, only a 20 from the host disables this button again.
                CommSocket.Send(new byte[] { 21 });
            }
        }
    }
}
