/*
 * Aborts by throwing a plain exception with the message "Abort Requested".
 */
namespace Zenmetor.Diagnostics.Internal
{
    public static class NativeAPI
    {
        public static void Zenmetor_Diagnostics_Abort()
        {
            throw new System.Exception("Abort Requested");
        }
    }
}
