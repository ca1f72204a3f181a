namespace si.renvilio.next.api_dll
{
    using System;
    using common.networking;
    using logic;
    using Microsoft.AspNetCore.Builder;
    using Microsoft.AspNetCore.Hosting;
    using Microsoft.AspNetCore.Http;
    using Microsoft.AspNetCore.Mvc;
    using Microsoft.AspNetCore.Mvc.Formatters;
    using Microsoft.Extensions.Configuration;
    using Microsoft.Extensions.DependencyInjection;

    /// <summary>
    /// Contains logic regarding Asp DotNet Core configuration.
    /// </summary>
    public class Startup
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Startup"/> class.
        /// </summary>
        /// <param name="configuration">Configuration object instance.</param>
        public Startup(IConfiguration configuration)
        {
            Configuration = configuration;
        }

        public IConfiguration Configuration { get; }

        /// <summary>
        /// This method is called by the runtime. Use this method to add services to the container.
        /// </summary>
        /// <param name="services">Collection of services.</param>
        public void ConfigureServices(IServiceCollection services)
        {
            services.AddMvcCore()
                .SetCompatibilityVersion(CompatibilityVersion.Version_2_1)
                .AddDataAnnotations()
                .AddJsonFormatters();

            // Registers controllers in the container, so they are built through it with their
            // constructor dependencies, including the singleton above.
            services.AddMvc().AddControllersAsServices();

            // Registered as a singleton so every controller resolves the same ExecutorController,
            // and any client state it keeps is shared across requests.
            services.AddSingleton<ExecutorController>();

            // GetValue<int> returns 0 when "Address:Port" is missing. If the firewall rule cannot
            // be opened, the process exits with -1 before the host starts.
            if (!NetworkingUtils.OpenFirewallPort(Configuration["FirewallRuleName"],
                Configuration.GetValue<int>("Address:Port")))
            {
                Environment.Exit(-1);
            }

            // Uses the same port as the firewall rule, so both must stay on one "Address:Port"
            // key.
            if (!NetworkingUtils.ReserveUrlForNonAdministratorUsersAndAccounts(
                Configuration.GetValue<int>("Address:Port"),
                Configuration["Address:Scheme"]))
            {
                Environment.Exit(-1);
            }
        }

        /// <summary>
        /// This method gets called by the runtime. Use this method to configure the HTTP request pipeline.
        /// </summary>
        /// <param name="app">Application builder instance.</param>
        /// <param name="env">Hosting environment instance.</param>
        public void Configure(IApplicationBuilder app, IHostingEnvironment env)
        {
            // The detailed exception page is enabled only in the Development environment.
            if (env.IsDevelopment())
            {
                app.UseDeveloperExceptionPage();
            }

            app.UseMvc();
        }
    }
}
