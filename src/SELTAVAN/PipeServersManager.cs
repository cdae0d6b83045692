/*
 * Creates MaxClients PipeServer instances numbered from 1 under one pipe name and starts them;
 * later it stops them all and clears the list, so a later Start builds fresh ones.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using LORDETRO;
using System;

namespace SELTAVAN
{
    class PipeServersManager
    {
        private const string EVENT_SOURCE = nameof(PipeServersManager);
        private List<PipeServer> lstPipeServers = new List<PipeServer>(Properties.Settings.Default.MaxClients);
        
        public void Start()
        {
            Task[] taskStart = new Task[Properties.Settings.Default.MaxClients];
            for (int n = 0; n < Properties.Settings.Default.MaxClients; ++n)
            {
                PipeServer PS = new PipeServer(n + 1);
                lstPipeServers.Add(PS);
                taskStart[n] = PS.StartAsync();
            }
            // StartAsync returns an already completed task, so this WaitAll returns at once.
            if (!Task.WaitAll(taskStart, TimeSpan.FromSeconds(10)))
            {
                LogManager.LogErrorAsync(EVENT_SOURCE, "Not all Pipe Servers started within 10 sec");
            }
        }

        public void Stop(string caller, string reason)
        {
            Task[] taskStop = new Task[lstPipeServers.Count];
            int n = 0;
            // StopAsync blocks for up to 30 seconds per server, so servers are stopped one after
            // another inside this loop, and their tasks are complete before WaitAll.
            foreach (PipeServer PS in lstPipeServers)
            {
                taskStop[n++] = PS.StopAsync();
            }
            if (!Task.WaitAll(taskStop, TimeSpan.FromSeconds(30)))
            {
                LogManager.LogErrorAsync(EVENT_SOURCE,
                        string.Format("Not all Pipe Servers stopped within 30 sec.\nCaller: {0}\nReason: {1}", 
                        caller, reason));
            }
            lstPipeServers.Clear();
        }
    }
}
