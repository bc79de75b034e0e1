// Part of the plain stand-in for the native toolbar program: the command line.
using System;

namespace NativeToolbar
{
    public static class Program
    {
        /// <summary>
        /// ToolbarHost [--profile DIR] [--web DIR] [--settings FILE] [--no-start] [--page elmenia]: starts the toolbar (or the page), then runs
        /// the commands typed on standard input, one a line, until quit or the end of the input.
        /// </summary>
        public static int Main(string[] args)
        {
            ToolbarHostOptions options = new ToolbarHostOptions();
            bool start = true;
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--profile" when i + 1 < args.Length: options.Profile = args[++i]; break;
                    case "--web" when i + 1 < args.Length: options.Web = args[++i]; break;
                    case "--settings" when i + 1 < args.Length: options.Settings = args[++i]; break;
                    case "--no-start": start = false; break;
                    case "--page" when i + 1 < args.Length: options.Page = args[++i]; break;
                    default:
                        Console.Error.WriteLine("usage: ToolbarHost [--profile DIR] [--web DIR] [--settings FILE] [--no-start] [--page elmenia]");
                        return 2;
                }
            }
            using (ToolbarHost host = new ToolbarHost(options))
            {
                try
                {
                    if (start && !host.Start())
                    {
                        return 0;
                    }
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("start failed: " + e);
                    return 1;
                }
                string line;
                while (!host.Quit && (line = Console.ReadLine()) != null)
                {
                    host.Execute(line);
                }
            }
            return 0;
        }
    }
}
