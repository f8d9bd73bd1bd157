/*
 * Registers the tags project, memory device and stream services, maps the stream endpoints, then
 * starts the project from the configured folder before the host runs.
 */
using FenbeRen.Tags;
using FenbeRen.Tags.MemoryDevice;
using FenbeRen.Tags.WebUi;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddTagsProjectServices();
builder.Services.AddMemoryDevice();
builder.Services.AddTagsStream();

var app = builder.Build();
app.MapTagsStream();

// 项目文件夹取自设置 ProjectRoot（相对内容根目录），默认是旁边的 sample。
var projectRoot = Path.Combine(app.Environment.ContentRootPath, app.Configuration["ProjectRoot"] ?? "sample");
// Start turns the path into an absolute one and stops any project already running.
app.Services.GetRequiredService<ITagsProjectCtrl>().Start(projectRoot);
app.Run();

public partial class Program;
