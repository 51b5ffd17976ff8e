namespace Tellera.Manager.Service.Base
{
    /// <summary>
    /// The module a mail comes from, passed to MailService.MailGonderYeni as its log user.
    /// </summary>
    public enum ModulType
    {
        Kullanici
    }
}
