// Stand-in for the Mailroom API server (see Server.cs). Start it with:
//   dotnet run --project stubs/MailroomServer -- --urls http://127.0.0.1:5080
MailroomServer.Server.Build(args).Run();
