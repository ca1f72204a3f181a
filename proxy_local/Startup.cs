/*
 * Configures the proxy's services and its request pipeline. ConfigureServices registers MVC and
 * JWT bearer checks. As side effects of startup it opens the firewall port, reserves the URL and
 * picks a free broadcast port. It then starts two broadcasters and fires a delayed background call
 * that sets a remote pool mode. Configure sends each /api/dll request through authorization,
 * DLL-info middleware and a proxy to the ApiDllAddress endpoint, and all other requests to the MVC
 * controllers.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using common.exceptions;
using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.Tokens;
using si.renvilio.next.common;
using si.renvilio.next.common.biro;
using si.renvilio.next;
using si.renvilio.next.common.exceptions;
using si.renvilio.next.common.logging;
using si.renvilio.next.common.networking;
using si.renvilio.next.common_mvc.errors;
using si.renvilio.next.common_proxy_core.authorization;
using si.renvilio.next.common_proxy_core.extensions;
using si.renvilio.next.common_proxy_standard.models;
using si.renvilio.next.common.serialization;

namespace si.renvilio.next.proxy_local
{
    public class Startup
    {
        public Startup(IConfiguration configuration)
        {
            Configuration = configuration;
        }

        public IConfiguration Configuration { get; }

        // This method gets called by the runtime. Use this method to add services to the container.
        public void ConfigureServices(IServiceCollection services)
        {
            // Add framework services.
            services.AddMvcCore().SetCompatibilityVersion(CompatibilityVersion.Version_2_1)
                .AddAuthorization()
                .AddDataAnnotations()
                .AddJsonFormatters();

            // Issuer, Audience and SecurityKey are the same settings LoginController and
            // RefreshController sign with, so the tokens they issue pass these checks; a token
            // past its expiry or lacking an expiry claim is rejected.
            services.AddAuthentication("Bearer")
                .AddJwtBearer(options =>
                {
                    options.RequireHttpsMetadata = false;
                    options.TokenValidationParameters = new TokenValidationParameters
                    {
                        ValidateIssuer = true,
                        ValidateAudience = true,
                        ValidateLifetime = true,
                        ValidateIssuerSigningKey = true,

                        ValidIssuer = Configuration["Issuer"],
                        ValidAudience = Configuration["Audience"],
                        IssuerSigningKey = new SymmetricSecurityKey(System.Text.Encoding.UTF8
                            .GetBytes(Configuration["SecurityKey"])),
                        RequireExpirationTime = true
                    };
                });

            //WebHost OpenPort
            if (!NetworkingUtils.OpenFirewallPort(
                Configuration["FirewallRuleName"],
                Configuration.GetValue<int>("Address:Port"),
                "in", "allow", "TCP", "private"))
            {
                // If the inbound TCP firewall rule cannot be opened, the process ends with -1
                // before the host starts listening.
                Environment.Exit(-1);
            }

            // The URL reservation for host + on the configured scheme and port must also succeed,
            // or the process exits the same way.
            if (!NetworkingUtils.ReserveUrlForNonAdministratorUsersAndAccounts(
                Configuration.GetValue<int>("Address:Port"),
                Configuration["Address:Scheme"],
                "+"))
            {
                Environment.Exit(-1);
            }

            Logger.Log("Settings", $"SqlServer: {Configuration["SqlServer"]}, Fiscalization: {Configuration["Fiscalization"]}, FilePath: {Configuration["FilePath"]}", true, false);

            //Testing if different process instance already reserved the port, sending request should fail
            while (true)
            {
                // A null result from Receive(3) ends the loop and keeps the current port; any
                // response or exception replaces the port with a random value from 19355 to 19454
                // and tries again, with no limit on attempts.
                try
                {
                    var response = new BroadcastReceiver(CommonGlobals.LOCAL_BROADCAST_PORT).Receive(3);
                    if (response == null)
                    {
                        Console.WriteLine("BROADCAST PORT SET TO " + CommonGlobals.LOCAL_BROADCAST_PORT);
                        break;
                    }
                    else
                    {
                        CommonGlobals.LOCAL_BROADCAST_PORT = new Random().Next(19355,19455);
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("Error during receiving broadcast " + e.Message + e.StackTrace);
                    CommonGlobals.LOCAL_BROADCAST_PORT = new Random().Next(19355,19455);
                }
            }

            // Created after the loop so it uses the final port; it announces this host's
            // "localIP:port" to Broadcast:Address, with Broadcast:Delay as its delay.
            Broadcaster broadcaster = new Broadcaster(
                NetworkingUtils.GetLocalIPAddress() + ":" +
                Configuration["Address:Port"],
                CommonGlobals.LOCAL_BROADCAST_PORT,
                Configuration.GetValue<int>("Broadcast:Delay"), true,
                new System.Net.IPEndPoint(System.Net.IPAddress.Parse(Configuration["Broadcast:Address"]), CommonGlobals.LOCAL_BROADCAST_PORT)
            );

            broadcaster.Start();

            // Announces the chosen broadcast port number, as text, to the loopback address on port
            // 50521.
            var portBroadcaster = new Broadcaster($"{CommonGlobals.LOCAL_BROADCAST_PORT}", 50521, 1000, false,
                new System.Net.IPEndPoint(System.Net.IPAddress.Loopback, 50521));
            portBroadcaster.Start();

            // ConfigureServices does not wait for this thread; the call runs one second later, and
            // a failure is only printed with its message, so startup continues either way.
            new Thread(() =>
            {
                Thread.Sleep(1000);
                try
                {
                    SetPoolMode().GetAwaiter().GetResult();
                }
                catch (Exception e)
                {
                    Console.WriteLine("Error during setting the Renvilio mode " + e.Message);
                }
            }).Start();
        }

        /// <summary>
        /// Sends a GET to api/pool/set-mode with mode=DLL on the endpoint built from the
        /// JalsaViaAddress settings; the response is discarded and the task always yields null.
        /// </summary>
        private async Task<object> SetPoolMode()
        {
            string url = $"{Configuration["JalsaViaAddress:Scheme"]}://{Configuration["JalsaViaAddress:Host"]}:{Configuration["JalsaViaAddress:Port"]}";
            string routePath = "api/pool/set-mode";
            var parameters = new Dictionary<string, string>
            {
                { "mode",  "DLL" },
            };
            await Http.Request(url, routePath, "Get", parameters);
            
            return null;
        }

        // This method gets called by the runtime. Use this method to configure the HTTP request pipeline.
        public void Configure(IApplicationBuilder app, IHostingEnvironment env)
        {
            if (env.IsDevelopment())
            {
                app.UseDeveloperExceptionPage();
            }

            // Authentication runs before the branch, so requests entering it already carry the
            // user from the bearer token.
            app.UseAuthentication();

            // Requests matching IsDllPath never reach MVC: they pass the authorization and
            // DLL-info middleware and are then forwarded by RunProxy to ApiDllAddress.
            app.MapWhen(IsDllPath, builder =>
            {
                builder.UseAuthorizationMiddleware();
                builder.UseDllInfoMiddleware();
                builder.RunProxy(new ProxyOptions()
                {
                    Scheme = Configuration["ApiDllAddress:Scheme"],
                    Host = Configuration["ApiDllAddress:Host"],
                    Port = Configuration["ApiDllAddress:Port"]
                });
            });

            app.UseMvc();
        }

        /// <summary>
        /// A prefix check that ignores case: /API/DLL/invite matches and /api/login does not; any
        /// path beginning with /api/dll, including /api/dllx, matches.
        /// </summary>
        private static bool IsDllPath(HttpContext httpContext)
        {
            return httpContext.Request.Path.Value.StartsWith("/api/dll",
                StringComparison.OrdinalIgnoreCase);
        }
    }
}
