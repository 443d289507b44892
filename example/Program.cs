using System;
using System.Linq;

namespace Example
{
    /// <summary>
    /// The start: loads one room, then plays it from typed input read from standard input.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1 || !Rooms.Names.Contains(args[0]))
            {
                Console.Error.WriteLine("usage: dotnet run --project example -- ROOM   (rooms: " + string.Join(", ", Rooms.Names) + ")");
                return 1;
            }
            Rooms.Load(args[0]);
            Console.Write(Commands.Look());
            string line;
            while ((line = Console.ReadLine()) != null) Commands.Execute(line);
            return 0;
        }
    }
}
