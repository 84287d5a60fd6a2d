/*
 * Named pipe server startup. Start stores the form in a static field, writes waiting messages to
 * the console, creates a new static client list and runs ServerThread on a background thread,
 * which does not keep the process alive on exit.
 */
using System;
using System.Collections.Generic;
using System.IO.Pipes;
using System.Threading;
using System.Windows.Forms;

namespace MiveMex.NamedPipes
{
    public class PipeServer
    {
        const int MAX_SERVER_THREADS = 32;

        private static List<string> listClients;

        private static Form Form;

        /// <summary>
        /// Calling Start again replaces the form and the list and starts another thread.
        /// </summary>
        public static void Start(Form form)
        {
            Form = form;

            Console.WriteLine("\n*** Named pipe server stream with impersonation example ***\n");
            Console.WriteLine("Waiting for client connect...\n");            

            listClients = new List<string>();
            Thread serverThread = new Thread(ServerThread);
            serverThread.IsBackground = true;
            serverThread.Start();
        }
        

        private static void ServerThread(object data)
        {
                
        }

    }
}
