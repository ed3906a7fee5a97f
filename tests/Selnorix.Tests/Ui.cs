using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace Selnorix.Tests
{
    /// <summary>
    /// Reaches the program's private fields and handlers, as the designer's events do, and plays
    /// the master on a socket while the UI thread keeps pumping its messages.
    /// </summary>
    static class Ui
    {
        const BindingFlags Flags = BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public;

        public static T Field<T>(object target, string name)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, Flags);
                if (f != null) return (T)f.GetValue(target);
            }
            throw new MissingFieldException(name);
        }

        public static object Call(object target, string name, params object[] args)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(Flags))
                    if (m.Name == name && m.GetParameters().Length == args.Length)
                        try { return m.Invoke(target, args); }
                        catch (TargetInvocationException e) { throw e.InnerException; }
            }
            throw new MissingMethodException(name);
        }

        /// <summary>A port no one listens on now, asked of the system.</summary>
        public static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>Pumps the UI thread until the condition holds or two seconds pass.</summary>
        public static bool PumpUntil(Func<bool> condition, int milliseconds = 2000)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (!condition())
            {
                if (sw.ElapsedMilliseconds > milliseconds) return false;
                Application.DoEvents();
                Thread.Sleep(5);
            }
            return true;
        }

        /// <summary>
        /// Answers the modal dialogs that open next, one answer each, as a user would: a path is
        /// typed into a file dialog's name box and its Open or Save button pressed; null closes a
        /// message box. Dialogs past the answers are closed, until the timer is disposed.
        /// </summary>
        public static System.Windows.Forms.Timer AnswerDialogs(params string[] answers)
        {
            int next = 0;
            Form answered = null;
            System.Windows.Forms.Timer user = new System.Windows.Forms.Timer { Interval = 100 };
            user.Tick += (s, e) =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal);
                if (dialog == null || dialog == answered) return;
                answered = dialog;
                string answer = next < answers.Length ? answers[next++] : null;
                if (answer == null) { dialog.Close(); return; }
                dialog.Controls.OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = answer;
                dialog.Controls.OfType<Button>().First(b => b.Text == "Open" || b.Text == "Save").PerformClick();
            };
            user.Start();
            return user;
        }

        /// <summary>
        /// Sends a request and reads the reply, or returns an empty array when none comes.
        /// </summary>
        public static byte[] Exchange(NetworkStream stream, params byte[] request)
        {
            stream.Write(request, 0, request.Length);
            PumpUntil(() => stream.DataAvailable, 1000);
            byte[] buffer = new byte[512];
            int n = 0;
            // The reply may come in more than one write: read until the line is quiet.
            while (PumpUntil(() => stream.DataAvailable, 200))
                n += stream.Read(buffer, n, buffer.Length - n);
            Array.Resize(ref buffer, n);
            return buffer;
        }
    }
}
