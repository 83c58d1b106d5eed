/*
 * Runs an action on the dispatcher's thread, directly when already on it, otherwise queued without
 * waiting for it.
 */
using System.Windows.Threading;

namespace GalveTec.Common
{
    public static class UIHelper
    {
        public static void MostrarMensajeSeguro(
            this Dispatcher dispatcher,
            System.Action action
        )
        {
            // With a null dispatcher this test fails and the call below does nothing, so the
            // action is skipped.
            if (dispatcher?.CheckAccess() == true)
            {
                action.Invoke();
            }
            else
            {
                dispatcher?.BeginInvoke(action);
            }
        }
    }
}
