// Stand-in for the Creatio application: the command line of what a CRM user or process does with the BpmOnline package.
//   run                                  start the package, consume its bus events and run its jobs until stopped
//   save <Schema> <Column>=<value> ...   insert an entity, or change the one whose Id is given; prints its Id
//   delete <Schema> <Id>                 delete an entity
//   call <Service> <Method> [arg ...]    call a method of a service the package registers; prints the result as JSON
//   import <file.xlsx>                   import bonuses from an Excel sheet; prints the result, then the reminder the import ends with
using System;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;

namespace CreatioHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var command = args.FirstOrDefault();
            if (!new[] { "run", "save", "delete", "call", "import" }.Contains(command) || (command != "run" && args.Length < (command == "import" ? 2 : 3)))
            {
                Console.Error.WriteLine("Usage: CreatioHost run | save <Schema> <Column>=<value> ... | delete <Schema> <Id> | call <Service> <Method> [arg ...] | import <file.xlsx>");
                return 2;
            }
            using (var host = CrmHost.Start(HostSettings.FromEnvironment(), command == "run"))
            {
                switch (command)
                {
                    case "run":
                        var stop = new ManualResetEventSlim();
                        Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Set(); };
                        AppDomain.CurrentDomain.ProcessExit += (_, _) => stop.Set();
                        Console.WriteLine("CreatioHost is running; Ctrl+C stops it");
                        stop.Wait();
                        break;
                    case "save":
                        Console.WriteLine(host.Save(args[1], args.Skip(2).ToArray()));
                        break;
                    case "delete":
                        Console.WriteLine(host.Delete(args[1], Guid.Parse(args[2])));
                        break;
                    case "call":
                        Console.WriteLine(JsonConvert.SerializeObject(host.Call(args[1], args[2], args.Skip(3).ToArray())));
                        break;
                    case "import":
                        var started = DateTime.Now;
                        var result = host.ImportBonuses(args[1]);
                        Console.WriteLine(JsonConvert.SerializeObject(result));
                        string reminding = null;
                        while (result.Success && (reminding = host.FindReminding(started)) == null) Thread.Sleep(500);
                        Console.WriteLine(reminding);
                        break;
                }
            }
            return 0;
        }
    }
}
