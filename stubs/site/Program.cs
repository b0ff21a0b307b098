// Stands in for the learning centre's website, which can't be had here: its pages, posts,
// certificate check, assistant and app API, served from seed.json with the state in memory.
// Start: dotnet run --project stubs/site --urls http://127.0.0.1:5080
using StandIn;

var builder = WebApplication.CreateBuilder(args);
builder.Services.ConfigureHttpJsonOptions(o =>
{
    o.SerializerOptions.PropertyNamingPolicy = Seed.Json.PropertyNamingPolicy;
    o.SerializerOptions.DefaultIgnoreCondition = Seed.Json.DefaultIgnoreCondition;
});
var app = builder.Build();
var state = new State(Seed.Load(Path.Combine(AppContext.BaseDirectory, "seed.json")));

Posts.Map(app, state);
Api.Map(app, state);
Chat.Map(app, state);
Pages.Map(app, state);
app.Run();
