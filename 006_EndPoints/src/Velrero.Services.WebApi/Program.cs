using Microsoft.Extensions.FileProviders;
using Velrero.Services.WebApi.EndPoints;

var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();

// The releases folder: appsettings.json, or --ReleasesPath on the command line.
var releasesPath = Path.GetFullPath(app.Configuration["ReleasesPath"] ?? "releases");

app.MapVelreroEndpoints(releasesPath);

// The zip that /latest.json names is downloaded at its Url, /<file name>.
if (Directory.Exists(releasesPath))
{
    app.UseStaticFiles(new StaticFileOptions { FileProvider = new PhysicalFileProvider(releasesPath) });
}

app.Run();
