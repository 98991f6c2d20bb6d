using System;

namespace ExcelVEOAddIn
{
    class PublishCompleteEventArgs : EventArgs
    {
        public Guid Id { get; private set; }

        public PublishCompleteEventArgs(Guid publishId)
        {
            this.Id = publishId;
        }
    }


    /// <summary>
    /// Tracks one publish until all three responses have arrived. PublishCompleteEvent then fires
    /// once and InProgress becomes false.
    /// </summary>
    class PendingPublish
    {
        public bool InProgress { get; private set; }
        public Guid Id { get; private set; }

        /// <summary>
        /// True if PublishXUtil implementation has received PublishXRequest and
        /// processed the supplied tables into domain objects
        /// </summary>
        public bool PublishResponseReceived
        {
            get { return publishResponseReceived; }
            set
            {
                publishResponseReceived = value;
                // Any of the three setters can be the one that completes the publish. The order of
                // arrival does not matter.
                CheckComplete();
            }
        }
        private bool publishResponseReceived;


        /// <summary>
        /// True once the processed response has been received from the PublishXUtil implementation.
        /// </summary>
        public bool PublishProcessedResponseReceived
        {
            get { return publishProcessedResponseReceived; }
            set
            {
                publishProcessedResponseReceived = value;
                CheckComplete();
            }
        }
        private bool publishProcessedResponseReceived;


        /// <summary>
        /// True when the language PublishXUtil implementation has committed the mapped tables to its data store.
        /// </summary>
        public bool PublishNotifyResponseReceived
        {
            get { return publishNotifyResponseReceived; }
            set
            {
                publishNotifyResponseReceived = value;
                CheckComplete();
            }
        }
        private bool publishNotifyResponseReceived;

        public event EventHandler<PublishCompleteEventArgs> PublishCompleteEvent;

        public PendingPublish()
        {
            this.InProgress = true;
            this.Id = Guid.NewGuid();
            // These assignments run CheckComplete, but all flags are false, so the event does not
            // fire here.
            this.PublishResponseReceived = false;
            this.PublishProcessedResponseReceived = false;
            this.PublishNotifyResponseReceived = false;
        }


        private void CheckComplete()
        {
            if (this.InProgress &&
                this.PublishNotifyResponseReceived &&
                this.PublishProcessedResponseReceived &&
                this.PublishResponseReceived)
            {
                // This runs only after all three flags are true while still in progress.
                // InProgress is cleared after the handlers return, so setting a flag again later
                // does not fire the event again. With no subscriber this call throws.
                this.PublishCompleteEvent(this, new PublishCompleteEventArgs(this.Id));
                this.InProgress = false;
            }
        }
    }
}
