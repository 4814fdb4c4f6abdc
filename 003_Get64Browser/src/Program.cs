/*
 * Starts the WPF application on the STA thread that WPF requires.
 */
using System;

namespace Get64Browser
{
    public class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
           var app = new App();
           app.InitializeComponent();
           app.Run();
          
        }
    }
}
