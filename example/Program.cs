// The start: dotnet run --project example -- <game folder>

if (args.Length != 1) { System.Console.Error.WriteLine("usage: EltaTia.Example <game folder>"); return 2; }
Host.Start(args[0]);
Host.LoadGame();
Host.PrintRegistered(System.Console.Out);
string line;
while ((line = System.Console.In.ReadLine()) != null) Host.Run(line, System.Console.Out);
return 0;
