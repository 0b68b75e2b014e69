// Stand-in for the update server. Usage: dotnet run --project stubs/UpdateServer -- <url> <catalogue folder>,
// for example http://127.0.0.1:5080 stubs/UpdateServer/sample

var server = UpdateServer.CatalogueServer.Start(args[0], args[1]);
Console.WriteLine($"Serving {Path.GetFullPath(args[1])} at {args[0]}");
server.App.WaitForShutdown();
