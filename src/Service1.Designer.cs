namespace ValueDmainDDNSClientService
{
    partial class Service1
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.ServerTimer = new System.Timers.Timer();
            this.CustomEventLog = new System.Diagnostics.EventLog();
            ((System.ComponentModel.ISupportInitialize)(this.ServerTimer)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.CustomEventLog)).BeginInit();
            // 
            // ServerTimer
            // 
            this.ServerTimer.Elapsed += new System.Timers.ElapsedEventHandler(this.ServerTimer_Elapsed);
            // 
            // Service1
            // 
            this.ServiceName = "ValueDmainDDNSClientService";
            ((System.ComponentModel.ISupportInitialize)(this.ServerTimer)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.CustomEventLog)).EndInit();
        }

        private System.Timers.Timer ServerTimer;
        private System.Diagnostics.EventLog CustomEventLog;
    }
}
