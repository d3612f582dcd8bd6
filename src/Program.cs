using System;
using System.IO.Pipes;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;

namespace VOWHelper
{
    static class Program
    {
        /// <summary>
        /// The start. A request such as "type=jobs,fid=42,e:report.docx" reaches the helper that
        /// listens on the pipe; the first start runs that helper.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            string request = args.Length > 0 ? "open " + args[0] : null;
            // A helper that already listens takes the request, and this start ends.
            if (SendToHelper(request, 500))
            {
                return;
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            var form = new Form1();
            if (request != null)
            {
                // The new form's own listener takes the request once the window shows.
                form.Shown += (sender, e) => SendToHelper(request, Timeout.Infinite);
            }
            Application.Run(form);
        }

        /// <summary>
        /// Returns false when no helper listens within the timeout. A null message connects and
        /// sends nothing: a start with no request has nothing to hand on.
        /// </summary>
        private static bool SendToHelper(string message, int timeout)
        {
            using (NamedPipeClientStream pipeClient =
                       new NamedPipeClientStream(".", "vow-edit-pipe",
                           PipeDirection.InOut,
                           PipeOptions.None,
                           TokenImpersonationLevel.Impersonation))
            {
                try
                {
                    pipeClient.Connect(timeout);
                }
                catch (TimeoutException)
                {
                    return false;
                }
                if (message != null)
                {
                    new StreamString(pipeClient).WriteString(message);
                }
                return true;
            }
        }
    }
}
