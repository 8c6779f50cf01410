// PhoneHost: the phone you start the app on. It opens /MainPage.xaml (or the uri given), then
// reads one command a line and prints the screen after each.
using System;

namespace PhoneHost
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Phone phone = new Phone();
            Console.WriteLine("commands: " + Phone.Commands);
            Console.Write(phone.Do("go " + (args.Length > 0 ? args[0] : "/MainPage.xaml")));
            string line;
            while (!phone.Closed && (line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                if (line.Trim().Length == 0)
                {
                    continue;
                }
                try
                {
                    Console.Write(phone.Do(line));
                }
                catch (ArgumentException e)
                {
                    Console.WriteLine(e.Message);
                }
            }
        }
    }
}
