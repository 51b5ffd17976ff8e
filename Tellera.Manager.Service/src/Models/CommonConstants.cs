namespace Tellera.Manager.Service.Models
{
    public static class CommonConstants
    {
        /// <summary>
        /// The workflow item type that starts a flow (Akış Başlangıcı).
        /// </summary>
        public const string WORK_FLOW_STATE_first = "a1";
    }
}
