// Stand-in for the back-office web server (not the real one): an in-memory minimal API serving the
// api/v1 routes the desktop program calls. Start: dotnet run --project stubs -- --urls http://127.0.0.1:5080
using Telretor.BackOfficeStub;

var app = BackOffice.Create(args);
app.Run();
