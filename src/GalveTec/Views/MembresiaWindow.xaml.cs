using System.Windows;
using Bluetooth;

namespace GalveTec.Views;

/// <summary>
/// MembresiaWindow.xaml - Ventana para mostrar información de suscripción y gestionar cuentas
/// </summary>
public partial class MembresiaWindow
{
    #region Variables

    // Referencia al servicio de InterData (se usa incluso cuando estamos offline)
    private readonly InterDataSessionManager _whatsAppService;
    /// <summary>
    /// This timer is created in the constructor and stopped and disposed in OnClosed.
    /// </summary>
    private System.Timers.Timer? _statusTimer;

    #endregion
}
