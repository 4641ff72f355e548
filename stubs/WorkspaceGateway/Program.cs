// Stand-in for the front of the multi-workspace Processing service (not part of this product). The BpmOnline package calls
// Processing with only its URL and token (SmrProcessingSettings), while Processing also needs `X-Workspace`: a request to
// /{workspaceId}/... is forwarded to PROCESSING_URL/... with `X-Workspace: {workspaceId}`, so that a CRM's ProcessingUrl
// is http://<gateway>/<its workspace id>. Listens on ASPNETCORE_URLS.
using System;
using System.Collections.Generic;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Yarp.ReverseProxy.Configuration;
using Yarp.ReverseProxy.Transforms;

var builder = WebApplication.CreateBuilder(args);
var route = new RouteConfig { RouteId = "workspace", ClusterId = "processing", Match = new RouteMatch { Path = "/{workspace:guid}/{**rest}" } }
    .WithTransformPathRouteValues("/{**rest}");
var processing = new DestinationConfig { Address = builder.Configuration["PROCESSING_URL"] ?? throw new ArgumentException("PROCESSING_URL is not set") };
builder.Services.AddReverseProxy()
    .LoadFromMemory(new[] { route }, new[] { new ClusterConfig { ClusterId = "processing", Destinations = new Dictionary<string, DestinationConfig> { ["processing"] = processing } } })
    .AddTransforms(context => context.AddRequestTransform(transform =>
    {
        transform.ProxyRequest.Headers.Add("X-Workspace", (string)transform.HttpContext.GetRouteValue("workspace"));
        return default;
    }));

var app = builder.Build();
app.MapReverseProxy();
app.Run();
