namespace RenteVia
{
    // Provides a common source for the names of standard Windows event logs, which are used by
    // services to log their activities and also to provide feedback of problems.
    // These standard Windows event logs are displayed using the Event Viewer.
    public static class EventLogName
    {
        /// <summary>
        /// These names are fixed strings; changing one makes services write to a different event
        /// log than the one already in use.
        /// </summary>
        public static string ToolRadioService
        {
            get { return "Tool Radio Service"; }
        }

        public static string NetworkCommandService
        {
            get { return "Network Command Service"; }
        }

        public static string CNCCommandService
        {
            get { return "CNC Command Service"; }
        }

        public static string BrivoNia
        {
            get { return "BrivoNia"; }
        }
    }
}
