// Stand-in for the back-office web server: builds the app and maps every route group.
namespace Telretor.BackOfficeStub;

public static partial class BackOffice
{
    /// <summary>
    /// Builds the stand-in with freshly seeded in-memory data. Tests call this and StartAsync on
    /// "--urls http://127.0.0.1:0".
    /// </summary>
    public static WebApplication Create(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        var app = builder.Build();
        var state = new StubState();

        MapSession(app, state);
        MapCatalog(app, state);
        MapBackOffice(app, state);
        return app;
    }

    // Session, configuration, devices, shell, sync pull/ack/heartbeat, dashboard, update and web-session routes.
    static partial void MapSession(WebApplication app, StubState state);

    // Catalog, POS, customers, inventory, sales, sale print and sync push routes.
    static partial void MapCatalog(WebApplication app, StubState state);

    // Purchases, purchase print, suppliers, expenses, payments and transfers routes.
    static partial void MapBackOffice(WebApplication app, StubState state);
}

/// <summary>
/// All in-memory data of the stand-in. Each route file adds its own part; Lock guards every change.
/// </summary>
public sealed partial class StubState
{
    public object Lock { get; } = new();

    public StubState()
    {
        SeedSession();
        SeedCatalog();
        SeedBackOffice();
    }

    partial void SeedSession();

    partial void SeedCatalog();

    partial void SeedBackOffice();
}
