// Stands in for the phone platform: the console's main thread runs the app, prints its screen and
// takes the typed commands (tap N, type N TEXT, pick N ITEM, toggle N, back, quit).
using System;
using System.Threading;

namespace Dortanex.Mobile.Phone
{
    public static class Program
    {
        public static void Main()
        {
            var phone = new Phone();
            var quit = false;
            string last = null;
            void Print(bool always)
            {
                var screen = phone.Screen();
                if (always || screen != last)
                    Console.WriteLine(screen);
                last = screen;
            }

            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
                {
                    var command = line;
                    phone.MainThread.BeginInvoke(() =>
                    {
                        var problem = phone.Do(command);
                        if (problem != null)
                            Console.WriteLine(problem);
                        Print(true);
                    });
                }
                phone.MainThread.BeginInvoke(() => quit = true);
            }) { IsBackground = true }.Start();

            phone.Start();
            Print(true);
            phone.MainThread.RunUntil(() => quit, TimeSpan.MaxValue, () => Print(false));
        }
    }
}
