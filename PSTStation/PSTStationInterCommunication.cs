/*
 * Links the service and the add-in through .NET Remoting over TCP, in both directions. Initialize
 * registers one static server channel and publishes this class in SingleCall mode. Remoting builds
 * a fresh instance for every incoming call, and the add-in's calls become the service's job
 * events. Outgoing calls go through a proxy that AddIn creates for each call. channelLock guards
 * the shared channel registration for Initialize, Uninitialize and AddIn.
 */
namespace PSTStation
{
    using System;
    using System.Collections;
    using System.Runtime.Remoting;
    using System.Runtime.Remoting.Channels;
    using System.Runtime.Remoting.Channels.Tcp;
    using PSTStationCore;
    using WeltaLio;

    // The service's side of the talk with the add-in, over .NET Remoting on this machine:
    // it serves InterCommunicationPSTStationService as "PSTStationService" on pststationservice.port (when not -1),
    // its calls doing what the custom commands do, and calls the add-in's InterCommunicationPSTStation
    // served as "BackupMyFolder" on pststation.port.
    public class PSTStationInterCommunication : MarshalByRefObject, InterCommunicationPSTStationService
    {
        private static readonly object channelLock = new object();
        private static TcpChannel serverChannel;
        /// <summary>
        /// Instances that Remoting creates never pass through Initialize, so AOMTrace can be null
        /// on them. The outgoing methods check for that before tracing.
        /// </summary>
        private FensaVik AOMTrace;

        public void Initialize(FensaVik AOMTrace)
        {
            this.AOMTrace = AOMTrace;
            int port = PSTStationConfiguration.currentConfig.pststationServiceRemotePort;
            // A port of -1 turns the Remoting server off.
            if (port == -1)
            {
                AOMTrace.TRACE("pststationservice.port is -1: the add-in uses the custom commands");
                return;
            }
            try
            {
                lock (channelLock)
                {
                    // Only the first Initialize registers the channel; later calls find it set and
                    // reuse it.
                    if (serverChannel == null)
                    {
                        Hashtable channelProperties = new Hashtable();
                        channelProperties["port"] = port;
                        // rejectRemoteRequests limits the channel to callers on this machine.
                        channelProperties["rejectRemoteRequests"] = true;
                        serverChannel = new TcpChannel(channelProperties, null, null);
                        ChannelServices.RegisterChannel(serverChannel, false);
                        // SingleCall: every call gets a new object built by its parameterless
                        // constructor.
                        RemotingConfiguration.RegisterWellKnownServiceType(typeof(PSTStationInterCommunication), "PSTStationService", WellKnownObjectMode.SingleCall);
                    }
                }
                AOMTrace.TRACE("PSTStationService served on port " + port);
            }
            catch (Exception e)
            {
                AOMTrace.TRACE_ERROR("Unable to serve PSTStationService on port " + port + ". Reason: " + e.Message);
            }
        }

        public void Uninitialize()
        {
            lock (channelLock)
            {
                if (serverChannel != null)
                {
                    // This stops listening and unregisters, so the port is freed and a later
                    // Initialize can register again.
                    serverChannel.StopListening(null);
                    ChannelServices.UnregisterChannel(serverChannel);
                    serverChannel = null;
                }
            }
        }

        public void InitializeAOMTrace(FensaVik AOMTrace)
        {
            this.AOMTrace = AOMTrace;
        }

        // Calls from the add-in: the same events as custom commands 128, 129 and 130
        public void InterCommNewJob()
        {
            // The flag for a new job is raised on the service, the same one that custom command
            // 128 raises.
            PSTStationService.SetCustomEvent(AOMTrace, PSTStationService.RunJobEvent);
        }

        public void InterCommStopJob()
        {
            PSTStationService.SetCustomEvent(AOMTrace, PSTStationService.StopJobEvent);
        }

        public void InterCommExit()
        {
            PSTStationService.SetCustomEvent(AOMTrace, PSTStationService.ExitEvent);
        }

        /// <summary>
        /// It has no body. A call that returns without a Remoting exception is itself the answer.
        /// </summary>
        public void InterCommValidateRemoting()
        {
        }

        // Calls to the add-in
        private InterCommunicationPSTStation AddIn()
        {
            lock (channelLock)
            {
                // A client channel is registered only when no channel named "tcp" exists. The
                // server TcpChannel from Initialize carries that default name, so it then also
                // carries the outgoing calls.
                if (ChannelServices.GetChannel("tcp") == null)
                    ChannelServices.RegisterChannel(new TcpClientChannel(), false);
            }
            // Activator.GetObject only builds a proxy. If the add-in is not listening, that shows
            // up as an exception on the first call.
            return (InterCommunicationPSTStation)Activator.GetObject(typeof(InterCommunicationPSTStation),
                "tcp://localhost:" + PSTStationConfiguration.currentConfig.pststationRemotePort + "/BackupMyFolder");
        }

        public void InterCommRefreshEvent()
        {
            // Failures are traced, not thrown, so the service carries on when the add-in is not
            // running.
            try { AddIn().InterCommRefreshEvent(); }
            catch (Exception e) { if (AOMTrace != null) AOMTrace.TRACE_ERROR("InterCommRefreshEvent failed: " + e.Message); }
        }

        public void InterCommRemotingValidated()
        {
            try { AddIn().InterCommRemotingValidated(); }
            catch (Exception e) { if (AOMTrace != null) AOMTrace.TRACE_ERROR("InterCommRemotingValidated failed: " + e.Message); }
        }

        public void InterCommRunJobFromID(int iJobID)
        {
            try { AddIn().InterCommRunJobFromID(iJobID); }
            catch (Exception e) { if (AOMTrace != null) AOMTrace.TRACE_ERROR("InterCommRunJobFromID failed: " + e.Message); }
        }
    }
}
