/*
 * Top-level entry point of the SMS service. It registers storage, the event bus, the SMS provider,
 * a web client, CQRS and event handlers, controllers and health checks. It then initialises SMS
 * storage before mapping controllers and running.
 */
using System;
using Microsoft.AspNetCore.Builder;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Talneren.Common.EventHandler;
using Talneren.Common.HealthCheck;
using Talneren.Common.WebApi.CQRS;
using Talneren.Sms.Application;
using Talneren.Sms.Application.Client;
using Talneren.Sms.WebApi.Infrastructure;

// Switches Npgsql to its legacy DateTime mapping before any connection exists.
AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);

var builder = WebApplication.CreateBuilder(args);
var services = builder.Services;
services.AddStorage(builder.Configuration);
// Anything that asks for DbContext gets the scoped IStorage instance. The cast throws if that
// instance is not a DbContext.
services.AddScoped<DbContext>(sp => (DbContext)sp.GetService<IStorage>());
services.AddEventBus(builder.Configuration);
services.AddSmsProvider(builder.Configuration);
services.AddScoped<IWebClient, WebClient>();
services.AddCQRS(typeof(IStorage).Assembly);
services.AddEventHandlers(typeof(IStorage).Assembly);
services.AddControllers();
services.AddHealthChecks().AddRabbitMqHealthCheck().AddDataBaseHealthCheck();

var app = builder.Build();
app.InitSmsStorage();
app.UseHealthChecks();
app.MapControllers();
app.Run();

public partial class Program
{
}
