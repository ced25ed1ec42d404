/*
 * Acts as a remoting endpoint that other processes call to refresh the folder view or start a
 * backup job. The form reference is taken once at construction. Refresh calls run on the form's UI
 * thread and block until done, while job runs launch the service executable beside this assembly
 * and return without waiting.
 */
using System;
using PSTStationCore;
using System.Windows.Forms;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Lifetime;
using System.Reflection;
using System.IO;

namespace BackupMyFolder
{
    class RemoteFunctions : MarshalByRefObject,InterCommunicationPSTStation
    {
        /// <summary>
        /// Set only in the constructor; if it was null then, refresh requests do nothing for this
        /// object's lifetime.
        /// </summary>
        private FrmFolderView p_FolderViewObject = null;

        public RemoteFunctions()
        {
            p_FolderViewObject = Connect.folderView;
        }
        public override object InitializeLifetimeService()
        {
            ILease lease = (ILease)base.InitializeLifetimeService();
            // Lease times can only be changed while the lease is still Initial; setting them later
            // throws.
            if (lease.CurrentState == LeaseState.Initial)
            {
                //when  client call the server always renew the livetimeservices
                lease.InitialLeaseTime = TimeSpan.FromSeconds(10);
                lease.SponsorshipTimeout = TimeSpan.FromSeconds(10);
                lease.RenewOnCallTime = TimeSpan.FromSeconds(10);
            }
            return lease;
        }

        public void InterCommRemotingValidated()
        {
        }

        public void InterCommRefreshEvent()
        {
            if (p_FolderViewObject != null && p_FolderViewObject.Visible)
            {
                // Runs the refresh on the form's thread and makes the remote caller wait for it;
                // hidden forms are skipped.
                IAsyncResult ia = p_FolderViewObject.BeginInvoke(new RefreshTreeViewDelegate(p_FolderViewObject.RefreshTreeViewForDelegate));
                p_FolderViewObject.EndInvoke(ia);
            }

            
        }


        public void InterCommRunJobFromID(int iJobID)
        {
                       

            try
            {

                System.Diagnostics.Process pProcess = new System.Diagnostics.Process();
                pProcess.StartInfo.FileName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\BackupMyFolderService.exe";
                // For example, job 7 gives the arguments "-job 7".
                pProcess.StartInfo.Arguments = "-job " + iJobID;                
                pProcess.StartInfo.UseShellExecute = false;
                pProcess.StartInfo.CreateNoWindow = true;
                // A missing executable is skipped silently, so the caller gets no error.
                if (File.Exists(pProcess.StartInfo.FileName))
                {
                   pProcess.Start();
                }
                // Only a started process holds an OS handle: it is released here.
                pProcess.Dispose();
            
            
            }
            catch
            {
                // A start that fails (access denied, not an executable) goes back to the remote caller.
                throw;
            }


        }

    }
}
