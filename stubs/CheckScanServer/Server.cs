/*
 * Stand-in for the check scan web server, which can't be had here: a small working replacement
 * of the /CheckScanAPI calls that the client makes, meant to run on loopback (--urls). Every call
 * carries HTTP Basic credentials, checked against users.json beside it; bundles and patterns live
 * in memory. Every answer is an ApiMessage in JSON.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace CheckScanServer;

public class ApiMessage
{
    public int Version { get; set; } = 1;
    public int Id { get; set; }
    public int Error { get; set; }
    public string Data { get; set; } = "";
    public bool Flag { get; set; }
}

public static class Server
{
    private record User(string Username, string Password, int Id, string Name);

    private record Bundle(int Id, string Type, List<JsonElement> Scans);

    private static readonly JsonSerializerOptions Options = new(JsonSerializerOptions.Web)
    {
        ReadCommentHandling = JsonCommentHandling.Skip
    };

    public static void Main(string[] args)
    {
        Create(args).Run();
    }

    public static WebApplication Create(string[] args)
    {
        var app = WebApplication.CreateBuilder(args).Build();
        var users = JsonSerializer.Deserialize<List<User>>(
            File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "users.json")), Options);
        var bundles = new List<Bundle> { new(1, "Checks", new()) };
        var patterns = new List<string[]>();

        User SignedIn(HttpRequest request)
        {
            var header = request.Headers.Authorization.ToString();

            if (!header.StartsWith("Basic "))
            {
                return null;
            }

            try
            {
                var credentials = Encoding.UTF8.GetString(Convert.FromBase64String(header[6..])).Split(':', 2);
                return users.FirstOrDefault(u => credentials.Length == 2
                    && u.Username == credentials[0] && u.Password == credentials[1]);
            }
            catch (FormatException)
            {
                return null;
            }
        }

        // Every call but Authenticate is refused without the right credentials.
        app.Use(async (context, next) =>
        {
            if (context.Request.Path != "/CheckScanAPI/Authenticate" && SignedIn(context.Request) == null)
            {
                await Failure("Username or password was incorrect.", StatusCodes.Status401Unauthorized)
                    .ExecuteAsync(context);
                return;
            }

            await next();
        });

        // A wrong password is still an answer: error 1 with a message, not a failed status.
        app.MapGet("/CheckScanAPI/Authenticate", (HttpRequest request) =>
            SignedIn(request) is User user
                ? Success(user.Id, user.Name)
                : Failure("Username or password was incorrect.", StatusCodes.Status200OK));

        app.MapGet("/CheckScanAPI/Bundles", () =>
        {
            lock (bundles)
            {
                return Success(0, JsonSerializer.Serialize(bundles.Select(b => new { id = b.Id, type = b.Type })));
            }
        });

        app.MapGet("/CheckScanAPI/CheckPatterns", () =>
        {
            lock (patterns)
            {
                return Success(0, JsonSerializer.Serialize(patterns));
            }
        });

        app.MapPost("/CheckScanAPI/AddPattern", async (HttpRequest request) =>
        {
            var pattern = JsonSerializer.Deserialize<string[]>((await ReadMessage(request)).Data);

            if (pattern.Length != 2)
            {
                return Failure("A pattern is a bank name and a pattern.", StatusCodes.Status400BadRequest);
            }

            lock (patterns)
            {
                patterns.Add(pattern);
            }

            return Success(0, "");
        });

        // Id 0 asks for a new bundle; the answer's id is the bundle the scans went into.
        app.MapPost("/CheckScanAPI/Upload", async (HttpRequest request) =>
        {
            var message = await ReadMessage(request);
            var scans = JsonSerializer.Deserialize<List<JsonElement>>(message.Data);

            lock (bundles)
            {
                var bundle = bundles.FirstOrDefault(b => b.Id == message.Id);

                if (message.Id == 0)
                {
                    bundle = new(bundles.Max(b => b.Id) + 1, "Checks", new());
                    bundles.Add(bundle);
                }
                else if (bundle == null)
                {
                    return Failure($"Bundle {message.Id} was not found.", StatusCodes.Status404NotFound);
                }

                bundle.Scans.AddRange(scans);

                return Success(bundle.Id, "");
            }
        });

        return app;
    }

    private static async System.Threading.Tasks.Task<ApiMessage> ReadMessage(HttpRequest request)
    {
        var form = await request.ReadFormAsync();
        return JsonSerializer.Deserialize<ApiMessage>(form["data"].ToString(), Options);
    }

    private static IResult Success(int id, string data)
    {
        return Results.Json(new ApiMessage { Id = id, Data = data });
    }

    private static IResult Failure(string data, int statusCode)
    {
        return Results.Json(new ApiMessage { Error = 1, Data = data }, statusCode: statusCode);
    }
}
