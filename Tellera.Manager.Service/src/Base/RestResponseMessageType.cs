/*
 * Three message kinds, numbered 0, 1 and 2 in the order they are declared.
 */
namespace Tellera.Manager.Service.Base
{
    public enum RestResponseMessageType
    {
        Info,
        Error,
        UserOnline
    }
}
