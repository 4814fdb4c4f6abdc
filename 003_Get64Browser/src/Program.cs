using System;

namespace Get64Browser
{
    public class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
           var tmpApp = new App();
           tmpApp.InitializeComponent();
           tmpApp.Run();
          
        }
    }
}
