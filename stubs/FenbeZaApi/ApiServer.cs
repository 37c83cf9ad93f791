// Stand-in for the FenbeZa API server (not to be had here): a small working replacement that
// answers from its own data.json and media/ folder. Bodies go both ways as FenbeZa.ServiceModels'
// types through Newtonsoft.Json, as the app sends them. Each answered request is written to
// standard output.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using FenbeZa.ServiceModels.Auth;
using FenbeZa.ServiceModels.Company;
using FenbeZa.ServiceModels.Media;
using Newtonsoft.Json;

namespace FenbeZaApi
{
    public static class ApiServer
    {
        public static void Main(string[] args)
        {
            Build(args).Run();
        }

        public static WebApplication Build(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.ClearProviders();
            var app = builder.Build();

            var data = JsonConvert.DeserializeObject<Data>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")));
            var mediaDirectory = Path.Combine(AppContext.BaseDirectory, "media");
            var key = RandomNumberGenerator.GetBytes(32);
            var sessions = new ConcurrentDictionary<(Guid, Guid), bool>();

            string Sign(int companyId, string fileName)
            {
                return Convert.ToHexString(HMACSHA256.HashData(key, Encoding.UTF8.GetBytes($"{companyId}/{fileName}")));
            }

            // The user's companies with their media, each item carrying its signature as SAS.
            IResult Respond(User user)
            {
                var companies = data.Companies.Where(c => user.Companies.Contains(c.Id)).Select(c =>
                    new CompanyDetails(c.Id, c.Name, c.Description, c.Email, c.URL, c.MediaItems.Select(m =>
                        new MediaItem(m.Id, m.Display, m.Type, $"?sig={Sign(c.Id, m.Filename)}") { Filename = m.Filename }).ToList()));
                return Results.Content(JsonConvert.SerializeObject(new LoginResponse(user.Id, companies.ToList())), "application/json");
            }

            // ApiServices sends its JSON as text/plain, so the raw body is read.
            async Task<T> Read<T>(HttpRequest request)
            {
                using var reader = new StreamReader(request.Body);
                return JsonConvert.DeserializeObject<T>(await reader.ReadToEndAsync());
            }

            app.Lifetime.ApplicationStarted.Register(() => Console.WriteLine($"[api] listening on {string.Join(", ", app.Urls)}"));
            app.Use(async (context, next) =>
            {
                await next();
                Console.WriteLine($"[api] {context.Request.Method} {context.Request.Path} -> {context.Response.StatusCode}");
            });

            app.MapPost("/API/login/", async (HttpRequest request) =>
            {
                var login = await Read<LoginDetails>(request);
                var user = data.Users.FirstOrDefault(u => u.Email == login?.Email && u.Password == login.Password);
                if (user == null)
                {
                    return Results.Unauthorized();
                }

                sessions[(user.Id, login.AppInstanceId)] = true;
                return Respond(user);
            });

            app.MapPost("/API/authenticate/", async (HttpRequest request) =>
            {
                var auth = await Read<AuthDetails>(request);
                var user = data.Users.FirstOrDefault(u => u.Id == auth?.UserId && sessions.ContainsKey((u.Id, auth.AppInstanceId)));
                return user == null ? Results.Unauthorized() : Respond(user);
            });

            app.MapGet("/media/{companyId:int}/{fileName}", (int companyId, string fileName, string sig) =>
            {
                var path = Path.Combine(mediaDirectory, fileName);
                if (sig != Sign(companyId, fileName))
                {
                    return Results.StatusCode(403);
                }

                return File.Exists(path) ? Results.File(path, "audio/wav") : Results.NotFound();
            });

            return app;
        }

        class Data
        {
            public List<User> Users = new List<User>();
            public List<CompanyDetails> Companies = new List<CompanyDetails>();
        }

        class User
        {
            public Guid Id { get; set; }
            public string Email = "";
            public string Password = "";
            public List<int> Companies = new List<int>();
        }
    }
}
