/*
 * Runs the AutoRunOptInToBusinessPolicies task once, using a static DesktopContext that must be
 * set before StartAsync, which otherwise throws ArgumentNullException. RunTaskAsync resolves the
 * task from the service provider, silently skips it when it is not registered, and otherwise
 * awaits its RunAsync with the shared context.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using DordaNix.Library.Types;

namespace DordaNix.Library.BackgroundTasks.eBay
{
    public class AutoRunBackgroundTasks

    {
        /// <summary>
        /// Static, so every instance and every call shares one context.
        /// </summary>
        public static DesktopContext Context { get; set; }

        private readonly IServiceProvider _serviceProvider;
        public AutoRunBackgroundTasks(IServiceProvider serviceProvider)
        {
            this._serviceProvider = serviceProvider;
        }

        public async Task StartAsync()
        {
            if (Context == null)
            {
                throw new ArgumentNullException(nameof(Context));
            }

            await this.RunTaskAsync<AutoRunOptInToBusinessPolicies>().ConfigureAwait(continueOnCapturedContext: false);
        }

        private async Task RunTaskAsync<T>() where T : IWLTimerTriggeredAzureFunction
        {
            var task = _serviceProvider.GetService<T>();

            if (task is null)
            {
                return;
            }

            await task.RunAsync(Context).ConfigureAwait(continueOnCapturedContext: false);
        }
    }
}
