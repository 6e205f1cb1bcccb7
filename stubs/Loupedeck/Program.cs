// Stand-in for the Loupedeck host program (not served by any registry).
// Usage: Loupedeck <plug-in dll>, then type press, turn, draw, list or quit.
namespace Loupedeck
{
    using System;

    public static class Program
    {
        public static void Main(String[] args)
        {
            if (args.Length != 1)
            {
                Console.WriteLine("usage: Loupedeck <plug-in dll>");
                return;
            }
            var host = new PluginHost(Console.Out);
            host.Load(args[0]);
            Console.WriteLine("commands: press <Class> [parameter], turn <Class> <parameter or -> <ticks>, draw <Class> [parameter], list, quit");
            String line;
            while ((line = Console.ReadLine()) != null && host.Execute(line))
            {
            }
            if (line == null)
            {
                host.Execute("quit");
            }
        }
    }
}
