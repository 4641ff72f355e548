/*
 * Starts the Core worker host with PostgreSQL storage, integration-event handlers from the
 * Application assembly, a RabbitMQ bus whose subscriptions a hosted service registers at start,
 * and database and bus health checks. Migrations run before the host starts.
 */
using System;
using Microsoft.AspNetCore.Builder;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Talneren.Common.EventBusRabbitMq;
using Talneren.Common.EventBusRabbitMq.Extensions;
using Talneren.Common.EventHandler;
using Talneren.Common.HealthCheck;
using Talneren.Loyalty.Core.Application.IntegrationEvents.Brand;
using Talneren.Loyalty.Core.Application.Interfaces;
using Talneren.Loyalty.Core.Storage;
using Talneren.Loyalty.Core.Worker;

// Set before any Npgsql use, so DateTime values keep Npgsql's legacy timestamp mapping.
AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);

var builder = WebApplication.CreateBuilder(args);
var configuration = builder.Configuration;

// The connection string is built from DB_* settings; a missing key interpolates as empty, giving
// for example "Port=" with no value.
builder.Services.AddDbContext<DbStorage>(o => o.UseNpgsql(
    $"Host={configuration["DB_HOST"]};Port={configuration["DB_PORT"]};Database={configuration["DB_NAME"]};Username={configuration["DB_USER"]};Password={configuration["DB_PASSWORD"]}"));
// IStorage and DbContext both resolve to the one scoped DbStorage, so within a scope every
// consumer shares the same context and its tracked changes.
builder.Services.AddScoped<IStorage>(sp => sp.GetRequiredService<DbStorage>());
builder.Services.AddScoped<DbContext>(sp => sp.GetRequiredService<DbStorage>());

builder.Services.AddEventHandlers(typeof(BrandEventHandler).Assembly);

builder.Services.Configure<RabbitMqOptions>(c =>
{
    c.HostName = configuration["RMQ_HOST"];
    c.UserName = configuration["RMQ_USER"];
    c.Password = configuration["RMQ_PASSWORD"];
    c.QueueName = configuration["RMQ_QUEUE"];
    c.VirtualHost = configuration["RMQ_VIRTUAL_HOST"];
    c.ExchangeName = "talneren.loyalty";
});
builder.Services.AddRabbitMqEventBus();
builder.Services.AddHostedService<EventBusHostedService>();

builder.Services.AddHealthChecks().AddDataBaseHealthCheck().AddRabbitMqHealthCheck();

var app = builder.Build();
// A scope is needed because the storage is registered scoped; migrations finish before Run, so the
// hosted service subscribes handlers only afterwards.
using (var scope = app.Services.CreateScope())
{
    scope.ServiceProvider.GetRequiredService<IStorage>().ApplyMigrations();
}

app.UseHealthChecks();
app.Run();

public partial class Program
{
}
