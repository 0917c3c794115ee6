// Starts the ticketing service stand-in (Api.cs): dotnet run -- --urls http://127.0.0.1:PORT
TicketingApi.Api.Build(args).Run();
