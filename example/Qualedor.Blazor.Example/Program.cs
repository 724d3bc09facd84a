/*
 * Configures and runs the example web app: registers interactive server-rendered Razor components
 * and Radzen services, then serves static files, Bootstrap assets and antiforgery checks before
 * mapping the App component.
 */
using Microsoft.Extensions.FileProviders;
using Qualedor.Blazor.Example.Components;
using Radzen;

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseStaticWebAssets();
builder.Services.AddRazorComponents().AddInteractiveServerComponents();
builder.Services.AddRadzenComponents();

var app = builder.Build();
app.UseStaticFiles();
// Bootstrap's dist folder, from the npm package installed beside the project
app.UseStaticFiles(new StaticFileOptions
{
    FileProvider = new PhysicalFileProvider(Path.Combine(app.Environment.ContentRootPath, "node_modules", "bootstrap", "dist")),
    RequestPath = "/bootstrap"
});
// Razor component endpoints require antiforgery middleware, so it must be added before they are
// mapped.
app.UseAntiforgery();
app.MapRazorComponents<App>().AddInteractiveServerRenderMode();
app.Run();
