// Stand-in for ABP's HTTP API host.
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Volo.Abp;
using Volo.Abp.Domain.Entities;
using Volo.Abp.Modularity;
using Zalvotia.Ics.Grouting;
using Zalvotia.Ics.Grouting.EntityFrameworkCore;

// Starts a web host over a SQLite context whose schema is created at startup. Each POST under
// /api/app/{service}/{method} is routed by reflection to a public method of a matching class in
// the application assembly, and its result or error comes back as JSON.
var builder = WebApplication.CreateBuilder(args);
builder.Services.AddDbContext<GroutingDbContext>(x => x.UseSqlite(builder.Configuration.GetConnectionString("Default")));
builder.Services.AddApplication<GroutingHttpApiHostModule>();
var app = builder.Build();
app.Services.CreateScope().ServiceProvider.GetRequiredService<GroutingDbContext>().Database.EnsureCreated();
app.MapPost("/api/app/{service}/{method}", async (string service, string method, JsonElement body, HttpContext context) =>
{
    // Hyphens are dropped and case is ignored, so grouting-record plus AppService matches
    // GroutingRecordAppService.
    bool Named(string name, string route) => name.Equals(route.Replace("-", ""), StringComparison.OrdinalIgnoreCase);
    var type = typeof(GroutingApplicationModule).Assembly.GetTypes().First(x => Named(x.Name, service + "AppService"));
    var action = type.GetMethods().First(x => Named(x.Name, method + "Async"));
    try
    {
        // A parameter with no body property of its name gets null, which reflection turns into the
        // default for value types.
        var task = (Task)action.Invoke(context.RequestServices.GetRequiredService(type), [.. action.GetParameters()
            .Select(x => body.TryGetProperty(x.Name, out var value) ? value.Deserialize(x.ParameterType, JsonSerializerOptions.Web) : null)]);
        await task;
        return Results.Json(action.ReturnType.IsGenericType ? task.GetType().GetProperty("Result").GetValue(task) : null);
    }
    catch (AbpException exception)
    {
        // Not-found gives 404; any other AbpException, such as a permission denial, gives 403.
        return Results.Json(new { error = new { exception.Message } }, statusCode: exception is EntityNotFoundException ? 404 : 403);
    }
});
app.Run();

[DependsOn(typeof(GroutingApplicationModule), typeof(GroutingEntityFrameworkCoreModule))]
public class GroutingHttpApiHostModule : AbpModule
{
}
