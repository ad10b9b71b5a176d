/*
 * Entry point: runs Velopack's startup hook, then creates, initializes and runs the WPF
 * application on an STA thread.
 */
using System;
using Velopack;

namespace Dyno.UI
{
    public class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            VelopackApp.Build().Run();
            App app = new App();
            app.InitializeComponent();
            app.Run();
        }
    }
}
