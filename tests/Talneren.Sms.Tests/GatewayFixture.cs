/*
 * Starts a provider gateway with fixed credentials and a temporary CA file, then starts service
 * processes whose HTTP and HTTPS traffic is sent through the gateway's proxy and trusts that CA.
 * Dispose deletes the CA file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ProviderGateway;

namespace Talneren.Tests
{
    /// <summary>The provider gateway for a test class, and hosts started to send through it.</summary>
    public abstract class GatewayFixture : IDisposable
    {
        public const string Login = "talneren", Password = "gateway-secret";
        /// <summary>
        /// An empty temporary file whose path is given to the Gateway and to each service as
        /// SSL_CERT_FILE.
        /// </summary>
        public readonly string CaFile = Path.GetTempFileName();
        public readonly Gateway Gateway;

        protected GatewayFixture(int socksPort)
        {
            Gateway = new Gateway(Login, Password, CaFile);
            Gateway.Start(0, socksPort);
        }

        /// <summary>
        /// The service name is the second dot-separated part of the assembly name, lowercased, then
        /// "_" and the lowercased provider; the password is the caller's, so a test can pass a
        /// wrong one.
        /// </summary>
        public ServiceProcess StartService(string hostFolder, string assembly, string provider, string password) =>
            new ServiceProcess(hostFolder, assembly, assembly.Split('.')[1].ToLower() + "_" + provider.ToLower(), new Dictionary<string, string>
            {
                ["SERVICE_PROVIDER"] = provider, ["SERVICE_LOGIN"] = Login, ["SERVICE_PASSWORD"] = password,
                ["HTTP_PROXY"] = "http://127.0.0.1:" + Gateway.ProxyPort, ["HTTPS_PROXY"] = "http://127.0.0.1:" + Gateway.ProxyPort,
                ["SSL_CERT_FILE"] = CaFile
            });

        /// <summary>The PersonalArea service, which asks for SMS and pushes with NeedSendSms and NeedSendPush.</summary>
        public static ServiceProcess StartPersonalArea() =>
            new ServiceProcess("Talneren.Loyalty.PersonalArea.WebApi", "Talneren.Loyalty.PersonalArea.WebApi", "personalarea", new Dictionary<string, string>());

        /// <summary>
        /// Only removes the CA file.
        /// </summary>
        public void Dispose() => File.Delete(CaFile);
    }
}
