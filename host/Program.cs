// The console head: starts the app, prints the page in view after each command, and reads commands.
using System;
using Acr.UserDialogs;

namespace BubblesGame.Host
{
    public static class Program
    {
        public static void Main()
        {
            var screen = new Screen(Setup.Start());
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
