// The console head: starts the app, prints the page in view after each command, and reads commands.
using System;
using Acr.UserDialogs;

namespace BubblesGame.Host
{
    public static class Program
    {
        // An argument is the app link that opens the app.
        public static void Main(string[] args)
        {
            var screen = new Screen(Setup.Start(args.Length > 0 ? new Uri(args[0]) : null));
            Console.WriteLine(screen.Settle());
            Console.WriteLine("Commands: tap N | tap TEXT | bubble X Y | back | menu | resume | link URL | quit (an empty line shows the page again)");
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim() == "quit" && !UserDialogs.HasOpenQuestion)
                    return;
                Console.WriteLine(screen.Run(line));
            }
            UserDialogs.EndOfInput();
            Console.WriteLine(screen.Settle());
        }
    }
}
