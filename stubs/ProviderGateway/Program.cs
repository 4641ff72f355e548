// Runs the provider gateway (see Gateway.cs), set up by environment variables, and prints each message it records.
using System;
using System.Text.Json;
using System.Threading;
using ProviderGateway;

string Setting(string name, string fallback) => Environment.GetEnvironmentVariable(name) ?? fallback;

var gateway = new Gateway(Setting("GATEWAY_LOGIN", "login"), Setting("GATEWAY_PASSWORD", "password"), Setting("GATEWAY_CA_FILE", "provider-gateway-ca.pem"));
gateway.Recorded = message => Console.WriteLine(JsonSerializer.Serialize(message));
gateway.Start(int.Parse(Setting("GATEWAY_PORT", "3128")), int.Parse(Setting("GATEWAY_SOCKS_PORT", "9050")));
Console.WriteLine($"Provider gateway: HTTP proxy on 127.0.0.1:{gateway.ProxyPort}, SOCKS5 on 127.0.0.1:{Setting("GATEWAY_SOCKS_PORT", "9050")}");
Thread.Sleep(Timeout.Infinite);
